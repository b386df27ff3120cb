/*
 * Creates an I18n for the system language, then fills a sprite and two texts from it once its
 * callback fires.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainScript : MonoBehaviour {
    private net.talvira.I18n i18n;
    // Use this for initialization
    void Start () {
        // I18nLoaded is passed as the onFinish callback, so the lookups run when I18n invokes it
        // rather than directly in Start.
        i18n = new net.talvira.I18n(this, () => I18nLoaded());
    }

    private void I18nLoaded(){
        // The scene must contain objects named Image, Text and Text2 with matching components, and
        // the stored values must really be a Sprite and strings, or the cast in Get fails.
        GameObject.Find("Image").GetComponent<Image>().sprite = i18n.Get<Sprite>("spr1");
        GameObject.Find("Text").GetComponent<Text>().text = i18n.Get<string>("text1");
        GameObject.Find("Text2").GetComponent<Text>().text = i18n.Get<string>("text2");
    }

}
