/*
 * Test1 creates an I18n with the parameterless constructor and uses testInit to replace the shared
 * static dict with dummy Japanese and English data. It then logs two lookups to exercise the
 * language fallback in Get.
 */
using UnityEngine;

namespace net.talvira {
public class I18nTest {
    private static net.talvira.I18n i18n;

    public static void Test1() {
        i18n = new net.talvira.I18n();
        // testInit reads the static i18n field, so it must run after that field is assigned.
        testInit(SystemLanguage.Japanese);
        Debug.Log("Get Test 1 : " + i18n.Get<string>("test1"));
        // "test2" exists only in English, so this lookup falls back to "hello world! test2".
        Debug.Log("Get Test 2 : " + i18n.Get<string>("test2"));
    }


    // 簡易初期化
    public static void testInit(){
        testInit(Application.systemLanguage);
    }
    // 簡易初期化
    public static void testInit(SystemLanguage lang){
        i18n.currentLang = lang;
        i18n.defaultLang = SystemLanguage.English;

        // ダミーデータで初期化
        // 日本語時
        var dictTest = new System.Collections.Generic.Dictionary<SystemLanguage, System.Collections.Generic.Dictionary<string, object>>();
        dictTest.Add(SystemLanguage.Japanese, new System.Collections.Generic.Dictionary<string, object>());
        dictTest[SystemLanguage.Japanese].Add("test1", "テスト文字列1");
        // 英語時
        dictTest.Add(SystemLanguage.English, new System.Collections.Generic.Dictionary<string, object>());
        dictTest[SystemLanguage.English].Add("test1", "hello world! test1");
        dictTest[SystemLanguage.English].Add("test2", "hello world! test2");

        // ディクショナリにセット
        net.talvira.I18n.dict = dictTest;
    }
}

}
