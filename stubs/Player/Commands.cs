// Stand-in for a person at the Unity player: each input command acts on the scene's objects, named by their path
// (the end of it is enough, e.g. GridUI.AcceptScreen/acceptButton).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Commands
{
    public const string Help = "commands: click PATH | key KEYCODE | type PATH TEXT | choose PATH INDEX|OPTION | toggle PATH [on|off] | show [PATH] | quit\n";

    //Runs one command line and returns what it prints
    public static string Run(string line)
    {
        string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return string.Empty;

        string command = words[0].ToLowerInvariant();
        if (command == "quit")
        {
            Application.Quit();
            return string.Empty;
        }
        if (command == "key")
        {
            KeyCode key;
            if (words.Length < 2 || !Enum.TryParse(words[1], true, out key))
                return "no such key\n";
            Input.Press(key);
            return string.Empty;
        }

        //a path may hold spaces (tabMenu/Save File): the longest run of words that names an object is the path
        string[] rest = words.Length > 1 ? line.Trim().Substring(words[0].Length).Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries) : new string[0];
        for (int n = rest.Length; n > 1; n--)
        {
            if (Find(string.Join(" ", rest, 0, n)) != null)
            {
                words = new[] { words[0], string.Join(" ", rest, 0, n), string.Join(" ", rest, n, rest.Length - n) };
                break;
            }
        }
        if (command == "show")
            return Show(words.Length > 1 ? Find(words[1]) : null);

        GameObject target = words.Length > 1 ? Find(words[1]) : null;
        if (target == null)
            return words.Length > 1 ? "not found: " + words[1] + "\n" : Help;
        string argument = words.Length > 2 ? words[2] : string.Empty;

        switch (command)
        {
            case "click":
                return Click(target);
            case "type":
                TMP_InputField inputField = target.GetComponent<TMP_InputField>();
                if (inputField == null)
                    return "not an input field\n";
                inputField.text = argument;
                inputField.onEndEdit.Invoke(argument);
                return string.Empty;
            case "choose":
                return Choose(target, argument);
            case "toggle":
                Toggle toggle = target.GetComponent<Toggle>();
                if (toggle == null)
                    return "not a toggle\n";
                toggle.isOn = argument == "" ? !toggle.isOn : argument == "on";
                return string.Empty;
        }
        return Help;
    }

    static string Click(GameObject target)
    {
        Button button = target.GetComponent<Button>();
        Toggle toggle = target.GetComponent<Toggle>();
        if (button != null && button.interactable)
            button.onClick.Invoke();
        else if (toggle != null && toggle.interactable)
            toggle.isOn = !toggle.isOn;
        else
        {
            PointerEventData pointer = new PointerEventData();
            foreach (IPointerDownHandler handler in target.GetComponents<IPointerDownHandler>())
                handler.OnPointerDown(pointer);
            foreach (IPointerUpHandler handler in target.GetComponents<IPointerUpHandler>())
                handler.OnPointerUp(pointer);
        }
        return string.Empty;
    }

    static string Choose(GameObject target, string option)
    {
        Dropdown dropdown = target.GetComponent<Dropdown>();
        TMP_Dropdown tmpDropdown = target.GetComponent<TMP_Dropdown>();
        List<string> options = dropdown != null ? dropdown.options.ConvertAll(o => o.text) : tmpDropdown != null ? tmpDropdown.options.ConvertAll(o => o.text) : null;
        if (options == null)
            return "not a dropdown\n";

        int index;
        if (!int.TryParse(option, out index))
            index = options.IndexOf(option);
        if (index < 0 || index >= options.Count)
            return "no such option: " + option + "\n";

        if (dropdown != null)
            dropdown.value = index;
        else
            tmpDropdown.value = index;
        return string.Empty;
    }

    //The object of the scene whose path is, or ends with, the given path; an active one first (assets are left out)
    public static GameObject Find(string path)
    {
        GameObject found = null;
        foreach (GameObject go in AllObjects())
        {
            string goPath = PathOf(go.transform);
            if (goPath == path || goPath.EndsWith("/" + path))
            {
                if (go.activeInHierarchy)
                    return go;
                if (found == null)
                    found = go;
            }
        }
        return found;
    }

    public static string PathOf(Transform transform)
    {
        return transform.parent == null ? transform.name : PathOf(transform.parent) + "/" + transform.name;
    }

    static IEnumerable<GameObject> AllObjects()
    {
        List<GameObject> all = new List<GameObject>();
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
            if (root.activeSelf)
                AddTree(root.transform, all);
        return all;
    }

    static void AddTree(Transform transform, List<GameObject> all)
    {
        all.Add(transform.gameObject);
        for (int i = 0; i < transform.childCount; i++)
            AddTree(transform.GetChild(i), all);
    }

    //The active objects under a path (or all of them) with their text, colour, toggle state and dropdown value
    static string Show(GameObject target)
    {
        StringBuilder builder = new StringBuilder();
        if (target != null)
            ShowTree(target.transform, 0, builder);
        else
            foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
                if (root.activeSelf)
                    ShowTree(root.transform, 0, builder);
        return builder.ToString();
    }

    static void ShowTree(Transform transform, int depth, StringBuilder builder)
    {
        GameObject go = transform.gameObject;
        builder.Append(' ', depth * 2).Append(go.name);

        TMP_Text tmpText = go.GetComponent<TMP_Text>();
        Text text = go.GetComponent<Text>();
        TMP_InputField inputField = go.GetComponent<TMP_InputField>();
        Graphic graphic = go.GetComponent<Graphic>();
        Toggle toggle = go.GetComponent<Toggle>();
        Dropdown dropdown = go.GetComponent<Dropdown>();
        TMP_Dropdown tmpDropdown = go.GetComponent<TMP_Dropdown>();

        if (tmpText != null)
            builder.Append(" \"").Append(tmpText.text).Append('"');
        if (text != null)
            builder.Append(" \"").Append(text.text).Append('"');
        if (inputField != null)
            builder.Append(" [").Append(inputField.text).Append(']');
        if (graphic != null && !graphic.color.Equals(Color.white))
            builder.Append(" colour ").Append(graphic.color.ToString());
        if (toggle != null)
            builder.Append(toggle.isOn ? " (on)" : " (off)");
        if (dropdown != null && dropdown.options.Count > 0)
            builder.Append(" <").Append(dropdown.options[dropdown.value].text).Append('>');
        if (tmpDropdown != null && tmpDropdown.options.Count > 0)
            builder.Append(" <").Append(tmpDropdown.options[tmpDropdown.value].text).Append('>');
        builder.Append('\n');

        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).gameObject.activeSelf)
                ShowTree(transform.GetChild(i), depth + 1, builder);
        }
    }
}
