using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using GridUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// These tests use the ECU from EcuTests.Connect, or a config file made from the ECU's EEPROM.
/// </summary>
public class GridTests
{
    //The ECU's RAM as the tuner holds it once the ECU has answered its RAM writes
    static ConfigurationDataLayout_005 EcuRam()
    {
        return (ConfigurationDataLayout_005)VelroTroInteropServices.BytesToStruct(VelroTroManager.instance.velroTroInterface.eeprom, typeof(ConfigurationDataLayout_005));
    }

    //The grid a renderer shows, by its title
    static string Title(GridRenderer renderer)
    {
        // A grid's title is the text of the renderer's graphLabel child.
        return Commands.Find(renderer.name + "/graphLabel").GetComponent<TextMesh>().text;
    }

    //A grid point: the renderer's child with that id
    static Drag Point(GridRenderer renderer, int id)
    {
        // This is a linear search over the children, and it returns null when no child has that
        // id.
        for (int i = 0; i < renderer.transform.childCount; i++)
        {
            Drag drag = renderer.transform.GetChild(i).GetComponent<Drag>();
            if (drag != null && drag.id == id)
                return drag;
        }
        return null;
    }

    static void Press(Tuner tuner, string key)
    {
        tuner.Do("key " + key);
        // One frame lets the key be handled before the caller checks anything.
        tuner.Frames(1);
    }

    //C opens the command window; the command is typed into it
    static void Command(Tuner tuner, string command)
    {
        Press(tuner, "C");
        // The window opening and then closing after typing shows the command was taken.
        Assert.True(UIController.instance.isOpen<CommandScreen>());
        tuner.Do("type GridUI.CommandScreen/inputField " + command);
        Assert.False(UIController.instance.isOpen<CommandScreen>());
    }

    //Drags the left mouse button from one point of a table to another (picking on a table goes by the points' screen positions)
    static void SelectPoints(Tuner tuner, GridRenderer2D table, int first, int last)
    {
        Input.MoveMouse(Camera.main.WorldToScreenPoint(Point(table, first).transform.position));
        // The button is pressed over the first point and then moved to the last, so the selection
        // spans from first to last.
        Input.PressMouse(0);
        tuner.Frames(1);
        Input.MoveMouse(Camera.main.WorldToScreenPoint(Point(table, last).transform.position));
        tuner.Frames(1);
    }

    //The ECU stand-in writes its default config to its EEPROM file as it starts; a copy in eeprom/ is a config file
    static void MakeConfigFile(Tuner tuner, string name)
    {
        string eeprom = Path.Combine(tuner.folder, "ecu.eeprom");
        tuner.StartEcu();
        // This waits up to 500 x 20 ms = 10 s for the file to reach its full 2048 bytes, so a
        // partly written file is not copied.
        for (int i = 0; i < 500 && !(File.Exists(eeprom) && new FileInfo(eeprom).Length == 2048); i++)
            Thread.Sleep(20);
        File.Copy(eeprom, Path.Combine(tuner.folder, "eeprom", name));
    }

    static void LoadConfigFile(Tuner tuner, string name)
    {
        tuner.Do("click tabMenu/Load File");
        tuner.Do("type GridUI.FileBrowserScreen/inputField " + name);
        tuner.Do("click GridUI.FileBrowserScreen/acceptButton");
        Assert.True(tuner.Until(() => GridManager.instance.IsGridActive(), 10), tuner.output);
    }

    [Fact]
    public void EditingTheFuelMapAndATableReachesTheEcuRam()
    {
        using (Tuner tuner = new Tuner())
        {
            EcuTests.Connect(tuner);
            GridManager grids = GridManager.instance;
            GridRenderer3D map = grids.renderer3D;
            GridRenderer2D table = grids.renderer2D;
            TMP_Dropdown gridList = Commands.Find("tabMenu/gridDropdown").GetComponent<TMP_Dropdown>();
            Assert.True(tuner.Until(() => gridList.options.Count == 22));
            byte[] eepromFile = File.ReadAllBytes(Path.Combine(tuner.folder, "ecu.eeprom"));

            //every grid from the menu's list, the fuel map last
            for (int i = 21; i >= 0; i--)
            {
                tuner.Do("choose tabMenu/gridDropdown " + i);
                // A grid without load sites is a 2D table.
                bool is2D = grids.grids[i].zStepArrayRaw == null;
                Assert.Equal(is2D, table.gameObject.activeSelf);
                Assert.Equal(!is2D, map.gameObject.activeSelf);
                Assert.Equal(grids.grids[i].gridName, Title(is2D ? table : map));
            }

            //auto-select picks the point nearest the engine's speed and load; P turns it off, the point stays
            int[] fuel = grids.grids[0].dataPointsRaw;
            tuner.Do("toggle tabMenu/Auto Select on");
            Assert.True(tuner.Until(() => map.selected.Count == 1 && map.selected[0] >= 30 && map.selected[0] % 15 != 0));
            Vector3 live = grids.GetLerpData().transform.position;
            Vector3 picked = Point(map, map.selected[0]).transform.position;
            // The map has 15 points per load line, so id 16 is one step up and one step right of
            // id 0. This gives one cell's size on both axes.
            Vector3 cell = Point(map, 16).transform.position - Point(map, 0).transform.position;
            Assert.True(Mathf.Abs(picked.x - live.x) <= cell.x && Mathf.Abs(picked.z - live.z) <= cell.z);
            Press(tuner, "P");
            Assert.False(GridFlags.autoSelectMode);
            Assert.Single(map.selected);

            //a left click over a point picks it: the raycast hits the grid's mesh
            int p = 47;
            Input.MoveMouse(Camera.main.WorldToScreenPoint(Point(map, p).transform.position));
            Input.PressMouse(0);
            tuner.Frames(2);
            Assert.Equal(new[] { p }, map.selected);
            int start = fuel[p];

            //arrows step by the smallest step, Q and A by 5%
            Press(tuner, "UpArrow");
            Assert.Equal(start + 1, fuel[p]);
            Press(tuner, "DownArrow");
            Assert.Equal(start, fuel[p]);
            Press(tuner, "Q");
            // This is 5% in integer arithmetic, e.g. 2000 goes to 2100.
            int raised = start + start * 5 / 100;
            Assert.Equal(raised, fuel[p]);
            Press(tuner, "A");
            // The 5% is taken of the raised value, so the point does not return to start, e.g.
            // 2100 goes to 1995.
            Assert.Equal(raised - raised * 5 / 100, fuel[p]);

            //typed commands, in ms (0..28 ms is 0..7000), clamped to the map's range
            Command(tuner, "=12");
            // 7000 / 28 = 250 per ms, so 12 ms is 3000.
            Assert.Equal(3000, fuel[p]);
            Command(tuner, "+1");
            Assert.Equal(3250, fuel[p]);
            Command(tuner, "-2");
            Assert.Equal(2750, fuel[p]);
            Command(tuner, "*3");
            // 2750 x 3 = 8250 is clamped to 7000.
            Assert.Equal(7000, fuel[p]);
            Command(tuner, "/4");
            // This divides the clamped 7000, not 8250.
            Assert.Equal(1750, fuel[p]);
            Command(tuner, "=ten");
            // A command that is not a number leaves the point unchanged.
            Assert.Equal(1750, fuel[p]);
            Command(tuner, "l");
            // l copies the point to the left.
            Assert.Equal(fuel[p - 1], fuel[p]);
            Command(tuner, "d");
            // d copies the point one load line below.
            Assert.Equal(fuel[p - 15], fuel[p]);
            Command(tuner, "i");
            int slope = fuel[p - 15] - fuel[p - 30];
            // i extends the slope of the two points below it, with one less allowed for rounding.
            Assert.InRange(fuel[p], fuel[p - 15] + slope - 1, fuel[p - 15] + slope);
            // The label shows the human value with up to two decimals and "ms".
            Assert.Equal(grids.grids[0].dataPointHumanReadableArray[fuel[p]].ToString("0.##") + "ms", Point(map, p).valueText.text.text);

            //a locked point that a click selects again is left as it is by a typed command
            int kept = fuel[p];
            Press(tuner, "L");
            // The mouse has not moved, so this click selects the locked point again.
            Input.PressMouse(0);
            tuner.Frames(2);
            Command(tuner, "+1");
            Assert.Equal(new[] { p }, map.selected);
            Assert.Equal(kept, fuel[p]);
            // Unlocking here lets later steps change the point.
            Press(tuner, "U");

            //axis mode: a left drag of the fourth speed handle (Unity's OnMouseDown/Drag/Up to the sphere under the pointer)
            //moves its speed site, a typed value sets it; the ECU gets it once axis mode is left
            tuner.Do("toggle tabMenu/Axis Mode on");
            Assert.True(GridFlags.gridManipMode);
            int[] speeds = grids.grids[0].xStepArrayRaw;
            int dragged = speeds[3];
            // Handle #4 is the fourth speed site, speeds[3]. Dragging it 5 pixels left must lower
            // it.
            tuner.Do("mouse HandleSphere(Clone)#4");
            tuner.Do("hold 0");
            tuner.Frames(1);
            Input.MoveMouse(Input.mousePosition - new Vector3(5, 0, 0));
            tuner.Frames(1);
            tuner.Do("release 0");
            tuner.Frames(1);
            Assert.True(speeds[3] < dragged);
            Command(tuner, "=2100");
            int site = speeds[3];
            Assert.Equal(2100, site);
            tuner.Do("toggle tabMenu/Axis Mode off");
            Assert.False(GridFlags.gridManipMode);
            tuner.Frames(1);

            //a table: points picked with the mouse, raised, locked and unlocked
            tuner.Do("choose tabMenu/gridDropdown 2");
            int[] temperature = grids.grids[2].dataPointsRaw;
            // The raw array is edited in place, so the starting values are kept in a copy.
            int[] before = (int[])temperature.Clone();
            SelectPoints(tuner, table, 3, 5);
            Assert.Equal(new[] { 3, 4, 5 }, table.selected);
            Press(tuner, "UpArrow");
            Command(tuner, "+10");
            for (int i = 3; i <= 5; i++)
                Assert.Equal(before[i] + 11, temperature[i]);
            Press(tuner, "L");
            // Locking the points clears the selection.
            Assert.Empty(table.selected);
            SelectPoints(tuner, table, 2, 6);
            Press(tuner, "UpArrow");
            // Points 3 to 5 are locked, so only 2 and 6 rise by 1.
            Assert.Equal(new[] { before[2] + 1, before[3] + 11, before[4] + 11, before[5] + 11, before[6] + 1 }, temperature.Skip(2).Take(5));
            Command(tuner, "+10");
            // Now every one of the five points is 11 above where it began.
            Assert.Equal(before.Skip(2).Take(5).Select(v => v + 11), temperature.Skip(2).Take(5));
            Press(tuner, "U");
            Assert.DoesNotContain(true, table.locked);

            //a table whose sites fall from left to right: a typed site stays between its neighbours
            tuner.Do("choose tabMenu/gridDropdown 11");
            tuner.Do("toggle tabMenu/Axis Mode on");
            tuner.Do("mouse HandleSphere(Clone)#5");
            tuner.Do("press 0");
            tuner.Frames(2);
            Command(tuner, "*1.1");
            Assert.Equal(154, grids.grids[11].xStepArrayRaw[4]);
            // The x position of point 4 has to lie between those of its neighbours.
            Assert.InRange(Point(table, 4).transform.position.x, Point(table, 3).transform.position.x, Point(table, 5).transform.position.x);
            tuner.Do("toggle tabMenu/Axis Mode off");

            //every change is in the ECU's RAM, and not yet in its EEPROM file
            Assert.True(tuner.Until(() => EcuRam().fuelMap[p] == fuel[p] && EcuRam().fuelMapSpeedSites[3] == site && EcuRam().fuelAirTempCompensationValues.SequenceEqual(temperature.Select(v => (byte)v))),
                "RAM: fuel " + EcuRam().fuelMap[p] + ", speed site " + EcuRam().fuelMapSpeedSites[3] + ", table " + string.Join(",", EcuRam().fuelAirTempCompensationValues));
            Assert.Equal(fuel.Select(v => (ushort)v), EcuRam().fuelMap);
            // The EEPROM file must be byte for byte what it was before the edits.
            Assert.Equal(eepromFile, File.ReadAllBytes(Path.Combine(tuner.folder, "ecu.eeprom")));

            //a corner of the fuel map with fewer, then more load sites than speed sites: it loads, each load line has a
            //point per speed, a shift right click puts the live marker under the pointer, a typed site moves its column
            tuner.Do("choose tabMenu/gridDropdown 0");
            foreach (int nz in new[] { 10, 15 })
            {
                // nz 10 gives 15 speeds, and nz 15 gives 10 speeds.
                int nx = 25 - nz;
                // A shallow copy keeps grids[0] unchanged, because the arrays cut below are new
                // ones.
                GridData cut = (GridData)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grids.grids[0], null);
                cut.xStepArrayRaw = speeds.Take(nx).ToArray();
                cut.zStepArrayRaw = cut.zStepArrayRaw.Take(nz).ToArray();
                // Point i takes row i / nx, column i % nx of the 15-wide map, e.g. nx 10, i 23 is
                // fuel[2 * 15 + 3] = fuel[33].
                cut.dataPointsRaw = Enumerable.Range(0, nx * nz).Select(i => fuel[i / nx * 15 + i % nx]).ToArray();
                // The old grid is released before one of another size is loaded.
                map.ReleaseGridData();
                map.LoadGridData(cut, new GridView(nx * nz));
                tuner.Frames(1);
                IEnumerable<LineRenderer> lines = Enumerable.Range(0, map.transform.childCount).Select(i => map.transform.GetChild(i).GetComponent<LineRenderer>()).Where(line => line != null);
                // Every line past the first nx must have nx points.
                Assert.All(lines.Skip(nx), line => Assert.Equal(nx, line.positionCount));

                // This is the fifth speed on the sixth load line.
                Vector3 point = Point(map, 5 * nx + 4).transform.position;
                Input.MoveMouse(Camera.main.WorldToScreenPoint(point));
                Input.HoldKey(KeyCode.LeftShift, true);
                Input.HoldMouse(1, true);
                tuner.Frames(2);
                Input.HoldMouse(1, false);
                Input.HoldKey(KeyCode.LeftShift, false);
                Assert.InRange(map.lerpPoint.transform.position.z, point.z - 1, point.z + 1);

                tuner.Do("toggle tabMenu/Axis Mode on");
                tuner.Do("mouse HandleSphere(Clone)#4");
                tuner.Do("press 0");
                tuner.Frames(2);
                Command(tuner, "=2000");
                for (int z = 0; z < nz; z++)
                    Assert.Equal(Point(map, 3).transform.position.x, Point(map, z * nx + 3).transform.position.x);
                tuner.Do("toggle tabMenu/Axis Mode off");
            }
        }
    }

    [Fact]
    public void OrthoViewFollowsTheLiveDataAndEachGridKeepsItsCamera()
    {
        using (Tuner tuner = new Tuner())
        {
            Main main = EcuTests.Connect(tuner);
            GridManager grids = GridManager.instance;
            UIController ui = main.uiController;
            Camera camera = Camera.main;
            Camera ortho = ui.orthoCamera;
            Assert.True(tuner.Until(() => grids.GetLerpData() != null));

            //the ortho view looks straight down on the live data's point of the 3D grid
            tuner.Do("click tabMenu/Ortho View");
            RawImage image = Commands.Find("GridUI.OrthoViewScreen/image").GetComponent<RawImage>();
            Texture first = image.texture;
            tuner.Frames(2);
            Assert.False(first);        //the texture of the first size is destroyed when it is sized again
            Assert.True(ui.isOpen<OrthoViewScreen>());
            Assert.True(ortho.gameObject.activeSelf && ortho.enabled);
            Assert.Equal(Color.white, image.color);
            Assert.NotNull(image.texture);
            Assert.NotNull(ortho.targetTexture);
            Vector3 live = grids.GetLerpData().transform.position;
            // The ortho camera sits 15 above the live point.
            Assert.Equal(new Vector3(live.x, 15, live.z), ortho.transform.position);
            Assert.True(Vector3.Distance(Vector3.down, ortho.transform.forward) < 0.001f);

            //a table closes it, a map opens it again
            tuner.Do("choose tabMenu/gridDropdown 2");
            Assert.False(ui.isOpen<OrthoViewScreen>());
            tuner.Do("choose tabMenu/gridDropdown 1");
            Assert.True(ui.isOpen<OrthoViewScreen>());

            //the ignition map's camera: I zooms in, O out, the right button rotates, the middle one pans
            Vector3 target = new Vector3(0, 0, -6);     //the camera orbits this at its zoom distance
            float distance = Vector3.Distance(camera.transform.position, target);
            Press(tuner, "I");
            float pressed = Vector3.Distance(camera.transform.position, target);
            tuner.Frames(1);
            float zoomedIn = Vector3.Distance(camera.transform.position, target);
            Assert.True(pressed < distance && zoomedIn < pressed);     //the key's release is a last step
            Press(tuner, "O");
            tuner.Frames(1);
            Assert.True(Vector3.Distance(camera.transform.position, target) > zoomedIn);
            Press(tuner, "I");
            tuner.Frames(1);
            // The distance is read again after the last zoom, so the rotation can be checked
            // against it.
            distance = Vector3.Distance(camera.transform.position, target);

            Vector3 position = camera.transform.position;
            Input.MoveMouse(new Vector3(900, 500, 0));
            Input.HoldMouse(1, true);
            tuner.Frames(1);
            Input.MoveMouse(new Vector3(1000, 550, 0));
            tuner.Frames(1);
            Input.HoldMouse(1, false);
            tuner.Frames(1);
            Assert.NotEqual(position, camera.transform.position);
            // Rotating changes the position but keeps the distance to the target.
            Assert.Equal(distance, Vector3.Distance(camera.transform.position, target), 3);

            Vector3 forward = camera.transform.forward;
            position = camera.transform.position;
            Input.HoldMouse(2, true);
            tuner.Frames(1);
            Input.MoveMouse(new Vector3(900, 500, 0));
            tuner.Frames(1);
            Input.HoldMouse(2, false);
            tuner.Frames(1);
            Assert.NotEqual(position, camera.transform.position);
            // Panning moves the camera without turning it.
            Assert.True(Vector3.Distance(forward, camera.transform.forward) < 0.001f);

            //a table's camera zooms by its orthographic size
            position = camera.transform.position;
            forward = camera.transform.forward;
            tuner.Do("choose tabMenu/gridDropdown 2");
            Assert.True(camera.orthographic);
            float size = camera.orthographicSize;
            Press(tuner, "I");
            tuner.Frames(1);
            Assert.True(camera.orthographicSize < size);
            size = camera.orthographicSize;

            //each grid keeps its own camera
            tuner.Do("choose tabMenu/gridDropdown 0");
            Assert.False(camera.orthographic);
            Assert.NotEqual(position, camera.transform.position);
            tuner.Do("choose tabMenu/gridDropdown 1");
            // Coming back to grid 1 restores its camera.
            Assert.True(Vector3.Distance(position, camera.transform.position) < 0.001f);
            Assert.True(Vector3.Distance(forward, camera.transform.forward) < 0.001f);
            tuner.Do("choose tabMenu/gridDropdown 2");
            Assert.Equal(size, camera.orthographicSize);
        }
    }

    [Fact]
    public void HudKeysSwitchGridsScaleLabelsLabelAllPointsAndConnect()
    {
        using (Tuner tuner = new Tuner())
        {
            //a config file, and an ECU on /dev/ttyS0 while the tuner was told to look on /dev/ttyS9
            Directory.CreateDirectory(Path.GetDirectoryName(Tuner.EditorJsonPath(tuner.folder)));
            // hasAccepted is set, so no Accept call follows Start in this test.
            File.WriteAllText(Tuner.EditorJsonPath(tuner.folder), "{\"hasAccepted\":true,\"commPort\":\"/dev/ttyS9\"}");
            // This also starts the ECU, which keeps running for the K step below.
            MakeConfigFile(tuner, "map.augee");
            Main main = tuner.Start();
            LoadConfigFile(tuner, "map.augee");
            GridManager grids = GridManager.instance;
            GridRenderer3D map = grids.renderer3D;

            //1-0: the first ten grids
            string[] keys = { "Alpha1", "Alpha2", "Alpha3", "Alpha4", "Alpha5", "Alpha6", "Alpha7", "Alpha8", "Alpha9", "Alpha0" };
            for (int i = 0; i < keys.Length; i++)
            {
                Press(tuner, keys[i]);
                Assert.Equal(grids.grids[i].gridName, Title(grids.IsGrid2D() ? (GridRenderer)grids.renderer2D : map));
                Assert.Equal(i, Commands.Find("tabMenu/gridDropdown").GetComponent<TMP_Dropdown>().value);
            }
            tuner.Do("choose tabMenu/gridDropdown Fuel Map");
            Assert.Equal("Fuel Map", Title(map));

            //M and N scale the points' labels; with LeftShift, the axis text
            Drag corner = Point(map, 0);
            Press(tuner, "M");
            // Each step is 0.1: 1 + 0.1 = 1.1, then 1.1 - 0.1 - 0.1 = 0.9.
            Assert.Equal(1.1f, corner.valueText.transform.localScale.x, 3);
            Press(tuner, "N");
            Press(tuner, "N");
            Assert.Equal(0.9f, corner.valueText.transform.localScale.x, 3);
            Assert.All(corner.textMeshes, text => Assert.Equal(1f, text.transform.localScale.x, 3));
            Input.Press(KeyCode.LeftShift);
            // With LeftShift held, only the axis texts grow, and the value label stays at 0.9.
            Press(tuner, "M");
            Assert.Equal(2, corner.textMeshes.Count);
            Assert.All(corner.textMeshes, text => Assert.Equal(1.1f, text.transform.localScale.x, 3));
            Assert.Equal(0.9f, corner.valueText.transform.localScale.x, 3);

            //J labels every point, and is kept in Editor.json
            Assert.False(corner.valueText.gameObject.activeSelf);
            Press(tuner, "J");
            // The fuel map here is 15 x 15 = 225 points.
            for (int i = 0; i < 225; i++)
                Assert.True(Point(map, i).valueText.gameObject.activeSelf);
            Assert.Contains("\"labelAllPoints\":true", tuner.EditorJson);

            //J and P show on the menu's toggles, and the toggles turn the modes off again
            Press(tuner, "P");
            Assert.True(GridFlags.autoSelectMode);
            Assert.True(Commands.Find("tabMenu/Label All Points").GetComponent<Toggle>().isOn);
            Assert.True(Commands.Find("tabMenu/Auto Select").GetComponent<Toggle>().isOn);
            tuner.Do("click tabMenu/Label All Points");
            tuner.Do("click tabMenu/Auto Select");
            Assert.False(GridFlags.labelAllPoints || GridFlags.autoSelectMode);
            Assert.False(Commands.Find("tabMenu/Label All Points").GetComponent<Toggle>().isOn);
            Assert.False(Commands.Find("tabMenu/Auto Select").GetComponent<Toggle>().isOn);
            Press(tuner, "J");

            //K forgets the chosen port and searches them all
            Assert.True(tuner.Until(() => tuner.output.Contains("messageText: Searching for VelroTro ECU on: /dev/ttyS9"), 15), tuner.output);
            // Thirty more frames pass to show no ECU is found on /dev/ttyS9.
            tuner.Frames(30);
            Assert.False(main.velrotroManager.IsConnected());
            Press(tuner, "K");
            Assert.True(tuner.Until(() => main.velrotroManager.IsConnected(), 15), tuner.output);

            //the next start labels every point again
            tuner.StopEcu();
            tuner.Quit();
            tuner.Start();
            // labelAllPoints is read back from Editor.json on start.
            Assert.True(GridFlags.labelAllPoints);
            Assert.True(Commands.Find("tabMenu/Label All Points").GetComponent<Toggle>().isOn);
            LoadConfigFile(tuner, "map.augee");
            Assert.True(Point(GridManager.instance.renderer3D, 0).valueText.gameObject.activeSelf);
        }
    }

    [Fact]
    public void SaveXmlWritesTheGridsAndTheEcuOptions()
    {
        using (Tuner tuner = new Tuner())
        {
            MakeConfigFile(tuner, "map.augee");
            // The ECU was started only to make the file, so it is stopped before the program
            // starts.
            tuner.StopEcu();
            Main main = tuner.Start();
            tuner.Accept();
            LoadConfigFile(tuner, "map.augee");
            Directory.CreateDirectory(Path.Combine(tuner.folder, "XML"));   //the program's folder holds it

            // The ".augee" name is written as XML/map.xml.
            Assert.True(XMLHelper.SaveXML("map.augee"));

            XElement data = XDocument.Load(Path.Combine(tuner.folder, "XML", "map.xml")).Root;
            List<GridData> grids = GridManager.instance.grids;
            XElement[] written = data.Elements("Grid").ToArray();
            Assert.Equal(grids.Select(grid => grid.gridName), written.Select(grid => (string)grid.Attribute("name")));
            for (int i = 0; i < grids.Count; i++)
            {
                Assert.Equal(grids[i].dataPointsRaw, XMLHelper.StringToInts((string)written[i].Element("Heights")));
                Assert.Equal(grids[i].xStepArrayRaw, XMLHelper.StringToInts((string)written[i].Element("xSteps")));
                Assert.Equal(grids[i].xStepArrayRaw.Length, (int)written[i].Attribute("vertx"));
                if (grids[i].zStepArrayRaw == null)
                {
                    // A table has neither zSteps nor vertz.
                    Assert.Null(written[i].Element("zSteps"));
                    Assert.Null(written[i].Attribute("vertz"));
                }
                else
                {
                    Assert.Equal(grids[i].zStepArrayRaw, XMLHelper.StringToInts((string)written[i].Element("zSteps")));
                    Assert.Equal(grids[i].zStepArrayRaw.Length, (int)written[i].Attribute("vertz"));
                }
            }

            //the ECU options by name (encoded as XML names) with their values
            VariablesScreen options = main.uiController.Get<VariablesScreen>();
            XAttribute[] values = data.Element("Options").Attributes().ToArray();
            // Every one of the 68 options is written, in the screen's order.
            Assert.Equal(68, values.Length);
            for (int i = 0; i < values.Length; i++)
            {
                Assert.Equal(options.GetName(i), XmlConvert.DecodeName(values[i].Name.LocalName));
                Assert.Equal(options.GetValue(i).ToString(), values[i].Value);
            }
            // 120 is the first option's value in the ECU's default config.
            Assert.Equal("120", values[0].Value);
        }
    }

    [Fact]
    public void RawValuesFromHumanValuesAndWritingGridsBack()
    {
        //the first raw value reaching the human value, in arrays that rise or fall; past the end, the last
        GridData grid = new GridData(new byte[] { 10, 20, 30 }, null, new byte[] { 1, 2, 3 }, null, null, null, "Table", "x", null, 3, 0, 0, 255, 0, 0);
        grid.dataPointHumanReadableArray = new[] { 0f, 0.5f, 1f, 1.5f };
        // 0.7 first reaches 1 at index 2.
        Assert.Equal(2, grid.GetRawValueFromHumanReadable(0.7f));
        Assert.Equal(3, grid.GetRawValueFromHumanReadable(1.5f));
        // A value below the first one gives index 0.
        Assert.Equal(0, grid.GetRawValueFromHumanReadable(-1f));
        // A value past the end gives the last index.
        Assert.Equal(3, grid.GetRawValueFromHumanReadable(9f));
        grid.dataPointHumanReadableArray = new[] { 12f, 8f, 4f, 0f };
        // For a falling array, 5 first falls to 4 at index 2.
        Assert.Equal(2, grid.GetRawValueFromHumanReadable(5f));
        Assert.Equal(0, grid.GetRawValueFromHumanReadable(12f));
        Assert.Equal(3, grid.GetRawValueFromHumanReadable(-3f));
        // 20 is already reached by 12 at index 0.
        Assert.Equal(0, grid.GetRawValueFromHumanReadable(20f));

        //Update writes the raw values back into the config's arrays; a size that no longer matches writes no more
        byte[] points = { 10, 20, 30 };
        byte[] sites = { 1, 2, 3 };
        ushort[] loads = { 100, 200, 300 };
        ushort[] map = { 1, 2, 3, 4, 5, 6, 7, 8, 9 };
        GridData table = new GridData(points, null, sites, null, null, null, "Table", "x", null, 255, 0, 0, 255, 0, 0);
        table.dataPointsRaw[1] = 99;
        table.xStepArrayRaw[2] = 7;
        // Update writes through to the arrays the grid was built from.
        Assert.True(table.Update());
        Assert.Equal(new byte[] { 10, 99, 30 }, points);
        Assert.Equal(new byte[] { 1, 2, 7 }, sites);
        table.dataPointsRaw = new[] { 1, 2 };
        table.xStepArrayRaw[0] = 5;
        // The points no longer match in size, and they are written first, so nothing is written
        // and the site change is lost too.
        Assert.False(table.Update());
        Assert.Equal(new byte[] { 10, 99, 30 }, points);
        Assert.Equal(new byte[] { 1, 2, 7 }, sites);

        // The map is 3 x 3, and its sites and loads are the arrays above.
        GridData grid3D = new GridData(null, map, sites, null, null, loads, "Map", "x", "z", 1000, 0, 0, 255, 0, 1000);
        grid3D.dataPointsRaw[0] = 500;
        grid3D.xStepArrayRaw = new[] { 1, 2 };
        // The points are written before the sites mismatch stops Update, so map[0] already holds
        // 500.
        Assert.False(grid3D.Update());
        Assert.Equal(500, map[0]);
        Assert.Equal(new byte[] { 1, 2, 7 }, sites);
        grid3D.xStepArrayRaw = new[] { 1, 2, 3 };
        grid3D.zStepArrayRaw = new[] { 150, 250 };
        // The speed sites match now and are written, but the loads mismatch stops Update before
        // the loads.
        Assert.False(grid3D.Update());
        Assert.Equal(new byte[] { 1, 2, 3 }, sites);
        Assert.Equal(new ushort[] { 100, 200, 300 }, loads);
        grid3D.zStepArrayRaw = new[] { 150, 250, 350 };
        Assert.True(grid3D.Update());
        Assert.Equal(new ushort[] { 150, 250, 350 }, loads);
    }
}
