/*
 * Lets the user pick a file in the eeprom folder under GridFlags.appDirectory, for either loading
 * or saving a config in one of two formats. SetState chooses load or save, and the dropdown
 * chooses the format, which also sets the extension filter. SearchFiles rebuilds the list of
 * pooled SaveElement rows only when the folder's file names differ from the last listing. Clicking
 * a row or typing sets inputFilename, and the accept button loads or saves that name, then closes
 * the window.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.IO;

namespace GridUI
{
    public class FileBrowserScreen : ScrollWindow
    {
        /// <summary>
        /// Enum order matches the dropdown options built from Enum.GetNames, so an option index
        /// casts straight to a format.
        /// </summary>
        public enum FileFormat
        {
            AUGML,
            AUGEE
        }

        [SerializeField]
        Button acceptButton;
        [SerializeField]
        TextMeshProUGUI buttonText;
        [SerializeField]
        TMP_InputField inputField;
        [SerializeField]
        TMP_Dropdown fileTypeDropdown;

        [SerializeField]
        RectTransform variableParent;

        bool isLoading = true;

        List<SaveElement> elements;
        List<string> options;
        /// <summary>
        /// Names from the last listing, compared with each new search to decide whether to rebuild.
        /// Null forces a rebuild.
        /// </summary>
        string[] files;
        float timer;

        string inputFilename;

        FileFormat fileFormat = FileFormat.AUGEE;

        public override void Initialise(PrefabManager prefabManager, SpriteManager spriteManager)
        {
            base.Initialise(prefabManager, spriteManager);

            acceptButton.onClick.AddListener(OnAcceptClicked);

            inputField.onValueChanged.AddListener(OnTextChanged);

            options = new List<string>(System.Enum.GetNames(typeof(FileFormat)));
            fileTypeDropdown.ClearOptions();
            fileTypeDropdown.AddOptions(options);
            // Listeners are removed before the initial value is set, so that setup does not call
            // OnFileFormatChanged.
            fileTypeDropdown.onValueChanged.RemoveAllListeners();

            fileTypeDropdown.value = (int)fileFormat;
            fileTypeDropdown.onValueChanged.AddListener(OnFileFormatChanged);

            elements = new List<SaveElement>();
        }

        /// <summary>
        /// Opening clears the typed name and lists the folder. Closing recycles every row and drops
        /// the listing, so the next open rebuilds from scratch.
        /// </summary>
        public override void SetActive(bool isActive)
        {
            base.SetActive(isActive);

            if(isActive)
            {
                inputField.text = "";
                SearchFiles();
            }

            if (!isActive)
            {
                timer = 0;
                Clear();
            }
        }

        /// <summary>
        /// Always saved inactive, so a stored layout does not reopen the browser.
        /// </summary>
        public override WindowSaveData GetWindowSaveData()
        {
            WindowSaveData data = base.GetWindowSaveData();
            data.isActive = false;

            return data;
        }

        /// <summary>
        /// Also re-searches, but if the listing is unchanged, the rows and inputFilename are kept.
        /// </summary>
        public void SetState(bool isLoading)
        {
            this.isLoading = isLoading;

            buttonText.text = isLoading ? "Load" : "Save";
            SearchFiles();
        }

        /// <summary>
        /// Returns every row to the pool. Setting files to null makes the next SearchFiles rebuild.
        /// </summary>
        public void Clear()
        {
            foreach(SaveElement element in elements)
            {
                prefabManager.Recycle(element.gameObject);
            }

            elements.Clear();

            files = null;
        }

        void OnFileClicked(string val)
        {
            inputFilename = val;
            inputField.text = inputFilename;
        }

        void OnTextChanged(string val)
        {
            inputFilename = val;
        }

        void OnFileFormatChanged(int index)
        {
            fileFormat = (FileFormat)index;

            SearchFiles();
        }

        /// <summary>
        /// An empty inputFilename is still passed on, and the window closes whatever the load or
        /// save outcome.
        /// </summary>
        void OnAcceptClicked()
        {
            if (isLoading)
            {
                LoadFile(inputFilename);
            }
            else
            {
                SaveFile(inputFilename);
            }

            OnClose();
        }

        /// <summary>
        /// timer is reset only when the list is rebuilt, so after five seconds without a change,
        /// SearchFiles runs on every frame.
        /// </summary>
        void Update()
        {
            timer += Time.deltaTime;

            if (timer > 5)
            {
                SearchFiles();
            }
        }

        /// <summary>
        /// Names are compared position by position, so the same names in a new order also count as
        /// a change. A failed search is treated as an empty listing, which clears the rows.
        /// </summary>
        void SearchFiles()
        {
            string[] results = SearchDirForFiles();
            bool searchAgain = false;

            if (results == null)
                results = new string[0];

            if (files != null)
            {
                if (results.Length == files.Length)
                {
                    for (int i = 0; i < results.Length && i < files.Length; i++)
                    {
                        if (results[i] != files[i])
                        {
                            searchAgain = true;
                            break;
                        }
                    }
                }
                else
                {
                    searchAgain = true;
                }
            }
            else
            {
                searchAgain = true;
            }

            if (searchAgain)
            {
                Clear();

                files = results;
                timer = 0;
                // A rebuild discards the chosen name, including one the user typed.
                inputFilename = "";

                for (int i = 0; i < files.Length; i++)
                {
                    SaveElement element = prefabManager.Get<SaveElement>();
                    element.Initialise();
                    element.SetData(files[i], OnFileClicked);
                    element.transform.SetParent(variableParent, false);

                    elements.Add(element);
                }
            }
        }

        void LoadFile(string filename)
        {
            // The format selected in the dropdown decides how the file is parsed, not the file's
            // own extension.
            string path = GridFlags.appDirectory + "//eeprom//" + filename;

            if (File.Exists(path))
            {
                switch (fileFormat)
                {
                    case FileFormat.AUGML:
                        VelroTroManager.instance.LoadAugmlConfig(path);
                        break;
                    case FileFormat.AUGEE:
                        VelroTroManager.instance.LoadAugeeConfig(path);
                        break;
                }
            }
            else
            {
                AugDebug.Log("Failed to load file: " + filename + "   " + path);
                UIController.instance.Get<MessageScreen>().AddMessage(string.Format("Failed to load config from disk: {0}",filename));
            }
        }

        /// <summary>
        /// Appends the format's extension when the name lacks it, then avoids overwriting by trying
        /// name(0), name(1) and so on. With cal.augee and cal(0).augee present, saving "cal" as
        /// AUGEE writes cal(1).augee.
        /// </summary>
        void SaveFile(string filename)
        {
            string directory = GridFlags.appDirectory + "//eeprom//";
            int index = 0;
            string finalFilePath;
            string path = directory + filename;
            string ext = System.IO.Path.GetExtension(filename);

            string name = System.IO.Path.GetFileNameWithoutExtension(filename);

            if (ext != GetExtention(fileFormat))
                path += GetExtention(fileFormat);

            while (File.Exists(path))
            {
                path = directory + name + "(" + index.ToString() + ")" + GetExtention(fileFormat);
                index++;
            }

            finalFilePath = path;

            // AUGML reports through Glue.ErrorMessage and AUGEE through MessageScreen. A save that
            // returns false shows nothing, and messages name the requested filename, not the final
            // suffixed path.
            if (fileFormat == FileFormat.AUGML)
            {
                try
                {
                    if (VelroTroManager.instance.SaveAugmlConfig(finalFilePath))
                    {
                        Glue.ErrorMessage(string.Format("Sucessfully Saved EEP ROM {0}", filename));
                    }
                }
                catch
                {
                    Glue.ErrorMessage(string.Format("Failed to Save EEP ROM to {0}", filename));
                }
            }

            else
            {
                try
                {
                    if (VelroTroManager.instance.SaveAugeeConfig(finalFilePath))
                    {
                        UIController.instance.Get<MessageScreen>().AddMessage(string.Format("Sucessfully Saved EEP ROM {0}", filename));
                    }
                }
                catch
                {
                    UIController.instance.Get<MessageScreen>().AddMessage(string.Format("Failed to Save EEP ROM to {0}", filename));
                }
            }
        }

        string GetExtention(FileFormat fileFormat)
        {
            switch(fileFormat)
            {
                case FileFormat.AUGML:
                    return ".augml";
                case FileFormat.AUGEE:
                    return ".augee";
                default:
                    return string.Empty;
            }
        }

        string GetSearchExtention(FileFormat fileFormat)
        {
            return string.Format("*{0}", GetExtention(fileFormat));
        }

        /// <summary>
        /// Returns bare file names, or null after posting a message when the folder cannot be read.
        /// The split on '/' keeps only the text after the last slash.
        /// </summary>
        string[] SearchDirForFiles()
        {
            List<string> results = new List<string>();
            string searchParentPath = GridFlags.appDirectory + "//eeprom//";

            try
            {
                results.AddRange(System.IO.Directory.GetFiles(searchParentPath, GetSearchExtention(fileFormat)));
            }
            catch
            {
                UIController.instance.Get<MessageScreen>().AddMessage(string.Format("Failed Get {0} Files in {1}",GetExtention(fileFormat),searchParentPath));
                return null;
            }

            for (int i = 0; i < results.Count; i++)
            {
                results[i] = System.IO.Path.GetFileName(results[i]);

                string[] split = results[i].Split(new char[1] { '/' });
                results[i] = split[split.Length - 1];
            }

            return results.ToArray();
        }
    }
}
