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
    public const string Help = "commands: click PATH | key KEYCODE | hold BUTTON|KEYCODE | release BUTTON|KEYCODE | type PATH TEXT | choose PATH INDEX|OPTION | toggle PATH [on|off] | mouse X Y | mouse PATH | press BUTTON | scroll DY | show [PATH] | quit\n"
        + "a PATH may end in #N: the Nth active object it names\n";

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
        if (command == "key" || command == "hold" || command == "release")
        {
            KeyCode key;
            int button;
            if (words.Length > 1 && command != "key" && int.TryParse(words[1], out button))
                Input.HoldMouse(button, command == "hold");
            else if (words.Length < 2 || !Enum.TryParse(words[1], true, out key))
                return "no such key\n";
            else if (command == "key")
                Input.Press(key);
            else
                Input.HoldKey(key, command == "hold");
            return string.Empty;
        }
        if (command == "press" || command == "scroll")
        {
            float amount;
            if (words.Length < 2 || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out amount))
                return Help;
            if (command == "press")
                Input.PressMouse((int)amount);
            else
                Input.Scroll(new Vector2(0, amount));
            return string.Empty;
        }
        float x, y;
        if (command == "mouse" && words.Length == 3 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
            && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
        {
            Input.MoveMouse(new Vector3(x, y, 0));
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

        //a person acts on what is shown only
        GameObject target = words.Length > 1 ? Find(words[1]) : null;
        if (target == null || !target.activeInHierarchy)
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
                // A person types key by key and ends the edit by leaving or submitting the field;
                // here the whole text is set at once and onEndEdit is raised directly.
                inputField.text = argument;
                inputField.onEndEdit.Invoke(argument);
                return string.Empty;
            case "choose":
                return Choose(target, argument);
            case "mouse":
                //a UI object's centre (the overlay canvas is in screen pixels), or a scene object as the camera sees it
                RectTransform rectTransform = target.transform as RectTransform;
                Vector3 point = rectTransform != null ? rectTransform.TransformPoint(new Vector3(rectTransform.rect.x + rectTransform.rect.width / 2, rectTransform.rect.y + rectTransform.rect.height / 2, 0)) : Camera.main.WorldToScreenPoint(target.transform.position);
                Input.MoveMouse(new Vector3(point.x, point.y, 0));
                return string.Format(CultureInfo.InvariantCulture, "mouse {0:0.#} {1:0.#}\n", point.x, point.y);
            case "toggle":
                Toggle toggle = target.GetComponent<Toggle>();
                if (toggle == null)
                    return "not a toggle\n";
                // Unlike click, this sets isOn even on a toggle that is not interactable, which a
                // person could not change.
                toggle.isOn = argument == "" ? !toggle.isOn : argument == "on";
                return string.Empty;
        }
        return Help;
    }

    /// <summary>
    /// A real click reaches, through Unity's EventSystem, only the topmost raycast target under the
    /// pointer and sends it pointer down, up and click events; here the named object is acted on
    /// directly even if something covers it, and a Button or Toggle gets only its onClick or isOn
    /// change.
    /// </summary>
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
        DropdownBase dropdown = target.GetComponent<DropdownBase>();
        if (dropdown == null)
            return "not a dropdown\n";
        List<string> options = dropdown.options.ConvertAll(o => o.text);

        int index;
        if (!int.TryParse(option, out index))
            index = options.IndexOf(option);
        if (index < 0 || index >= options.Count)
            return "no such option: " + option + "\n";

        dropdown.value = index;
        return string.Empty;
    }

    //The object of the scene whose path is, or ends with, the given path; an active one first (assets are left out).
    //PATH#N is the Nth active one, in scene order.
    public static GameObject Find(string path)
    {
        int nth = 1;
        int mark = path.LastIndexOf('#');
        bool numbered = mark >= 0 && int.TryParse(path.Substring(mark + 1), out nth);
        if (numbered)
            path = path.Substring(0, mark);
        else
            nth = 1;

        GameObject found = null;
        foreach (GameObject go in AllObjects())
        {
            string goPath = PathOf(go.transform);
            if (goPath == path || goPath.EndsWith("/" + path))
            {
                if (go.activeInHierarchy && --nth == 0)
                    return go;
                if (found == null && !numbered)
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
        DropdownBase dropdown = go.GetComponent<DropdownBase>();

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
        builder.Append('\n');

        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).gameObject.activeSelf)
                ShowTree(transform.GetChild(i), depth + 1, builder);
        }
    }
}
