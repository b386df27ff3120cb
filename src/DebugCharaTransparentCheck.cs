/*
 * Each frame, copies the colour alpha of the first ten CharaManager characters into the public
 * fields c1 to c10, so they show in the Inspector. Start caches the CharaManager and builds a
 * ten-slot list. Update fills that list and then writes it back into the fields.
 */
using UnityEngine;
using System.Collections.Generic;

// 値表示用変数にα値を代入して
// インスペクタウィンドウに表示する
[RequireComponent(typeof(CharaManager))]
public class DebugCharaTransparentCheck : MonoBehaviour {
    private CharaManager cm;

    public float c1, c2, c3, c4, c5, c6, c7, c8, c9, c10;
    private List<float> cFields;

    void Start() {
        cm = GetComponent<CharaManager>();

        // Floats are copied by value, so this list only holds the field values from Start and is
        // used as a buffer, not as references to c1 to c10.
        cFields = new List<float>(){
            c1, c2, c3, c4, c5, c6, c7, c8, c9, c10
        };
    }
    
    void Update() {
        // cm.charas must hold at least ten entries, and each entry must have a Renderer.
        for(int i=0; i<10; i++){
            cFields[i] = cm.charas[i].GetComponent<Renderer>().material.color.a;
        }
    
        // Writing to the list does not change the fields, so each field has to be assigned here
        // for the Inspector to show the new alpha.
        c1 = cFields[0];
        c2 = cFields[1];
        c3 = cFields[2];
        c4 = cFields[3];
        c5 = cFields[4];
        c6 = cFields[5];
        c7 = cFields[6];
        c8 = cFields[7];
        c9 = cFields[8];
        c10 = cFields[9];
    }
}
