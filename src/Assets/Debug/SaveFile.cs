using UnityEngine;
using System.IO;


public class SaveFile : MonoBehaviour {
    void Awake() {
            //Load sm files
            TextAsset[] textFiles = Resources.LoadAll<TextAsset>("");

            //Write files to persistence data if not exist
            foreach (TextAsset textFile in textFiles) {
                    string path = Application.persistentDataPath + "/" + textFile.name + ".sm";
                    // Existing copies are never overwritten, so edits persist across launches, but
                    // updated resources never replace them.
                    if (!System.IO.File.Exists(path)) {
                            System.IO.File.WriteAllText(path, textFile.text);
                    }
            }
    }

    void Update() {
    }
}
