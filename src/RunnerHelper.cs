/*
 * Builds, saves and rebuilds the grid cells of a runner segment. CreateCell makes a cell with four
 * placeholder wall objects. SetWallsPrefabs, SetFloor and SetInterior then replace the cell's
 * children with prefabs loaded from Resources folders, chosen by name strings stored on the cell:
 * "null" removes a part and an empty name means "default". Save walks BralatraRoot's slots and
 * writes one JSON object per line into a Segment. Load reads those lines back, recreating each
 * cell with its movable, special and interior, and then links teleports and buttons in a second
 * pass. Load stores the instantiate delegate in a static field that every prefab-building method
 * uses, so it must run before any of them builds from a prefab.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class RunnerHelper
{
    /// <summary>
    /// Delegate that makes every prefab copy in this class. Only Load(Segment, ...) sets it, and it
    /// stays after that call returns, so later editor calls to SetWall, SetFloor or SetInterior
    /// reuse the last delegate given.
    /// </summary>
    private static Func<UnityEngine.Object, UnityEngine.Object> _instantiateFunc;

    /// <summary>
    /// Creates a bare cell at a grid position, builds its walls and floor, and leaves PrefabFloor
    /// holding the requested floor name. For example, position (3,4) gives an object named "Cell
    /// (3:4)".
    /// </summary>
    public static BralatraCell CreateCell(Point2 position, string floorPrefab)
    {
        var cellGo = new GameObject();
        cellGo.name = string.Format("Cell ({0}:{1})", position.X, position.Y);
        cellGo.transform.position = position * 1f;
        BralatraCell cell = cellGo.AddComponent<BralatraCell>();

        cell.Coords = new Point2(position);

        // These empty objects are placeholders. SetWall copies each one's local position onto the
        // real wall, so all four must exist before SetWallsPrefabs runs. Up and Down sit at ±0.45
        // on z, Right and Left at ±0.45 on x.
        var wallGo = new GameObject();
        wallGo.transform.parent = cellGo.transform;
        wallGo.transform.localPosition = new Vector3(0, 0, 0.45f);
        cell.SetWall(MoveDirection.Up, wallGo);

        wallGo = new GameObject();
        wallGo.transform.parent = cellGo.transform;
        wallGo.transform.localPosition = new Vector3(0, 0, -0.45f);
        cell.SetWall(MoveDirection.Down, wallGo);

        wallGo = new GameObject();
        wallGo.transform.parent = cellGo.transform;
        wallGo.transform.localPosition = new Vector3(0.45f, 0, 0);
        cell.SetWall(MoveDirection.Right, wallGo);

        wallGo = new GameObject();
        wallGo.transform.parent = cellGo.transform;
        wallGo.transform.localPosition = new Vector3(-0.45f, 0, 0);
        cell.SetWall(MoveDirection.Left, wallGo);

        // Setup other
        var noname = Application.isPlaying ? "null" : "default";
        // In play mode every wall name is "null", so SetWall destroys the placeholders and the
        // cell keeps no wall objects. In the editor the placeholders become the "default" wall
        // prefab.
        cell.PrefabWallUp = cell.PrefabWallRight = cell.PrefabWallLeft = cell.PrefabWallDown = noname;
        RunnerHelper.SetWallsPrefabs(cell);

        // The floor follows the same pattern: play mode passes "null" so no floor is built, and
        // the editor builds the requested one.
        cell.PrefabFloor = Application.isPlaying ? "null" : floorPrefab;
        RunnerHelper.SetFloor(cell);

        // Puts the real floor name back after SetFloor, so the cell still reports it, and Save
        // writes it, even when no floor was built.
        cell.PrefabFloor = floorPrefab;

        return cell;
    }

    /// <summary>
    /// Replaces the wall object on one side with a copy of "Walls/&lt;resource&gt;". The copy keeps
    /// the old object's local position and is shown only if the cell's matching Wall flag is set.
    /// </summary>
    public static void SetWall(MoveDirection side, string resource, BralatraCell cell)
    {
        if (string.IsNullOrEmpty(resource))
            resource = "default";
        // The "null" name ignores side and destroys all four wall objects at once.
        if (resource == "null")
        {
            UnityEngine.Object.DestroyImmediate(cell._wallLeftGo);
            UnityEngine.Object.DestroyImmediate(cell._wallRightGo);
            UnityEngine.Object.DestroyImmediate(cell._wallDownGo);
            UnityEngine.Object.DestroyImmediate(cell._wallUpGo);
            return;
        }
        var holder = Resources.Load("Walls/" + resource, typeof (GameObject)) as GameObject;
        // A prefab that is not found is replaced by "Walls/default", with a warning that names the
        // missing resource.
        if (holder == null)
        {
            Debug.LogWarning(string.Format("Can't find resource with name: \"{0}\". It will be replaced with \"default\".", resource), cell);
            resource = "default";
            holder = Resources.Load("Walls/" + resource, typeof(GameObject)) as GameObject;
        }
        var go = (GameObject)_instantiateFunc(holder);
        // Each side turns the same prefab about the vertical axis: Right 0°, Down 90°, Left 180°,
        // Up -90°.
        switch (side)
        {
            case MoveDirection.Left:
                go.transform.parent = cell.transform;
                go.name = "Left wall";
                // Reads the old wall's position before destroying it, so the old object must still
                // exist at this point.
                go.transform.localPosition = cell._wallLeftGo.transform.localPosition;
                go.transform.localRotation = Quaternion.Euler(0, 180, 0);
                UnityEngine.Object.DestroyImmediate(cell._wallLeftGo);
                cell._wallLeftGo = go;
                cell._wallLeftGo.SetActive(cell.WallLeft);
                break;

            case MoveDirection.Up:
                go.transform.parent = cell.transform;
                go.name = "Up wall";
                go.transform.localPosition = cell._wallUpGo.transform.localPosition;
                go.transform.localRotation = Quaternion.Euler(0, -90, 0);
                UnityEngine.Object.DestroyImmediate(cell._wallUpGo);
                cell._wallUpGo = go;
                cell._wallUpGo.SetActive(cell.WallUp);
                break;

            case MoveDirection.Right:
                go.transform.parent = cell.transform;
                go.name = "Right wall";
                go.transform.localPosition = cell._wallRightGo.transform.localPosition;
                go.transform.localRotation = Quaternion.Euler(0, 0, 0);
                UnityEngine.Object.DestroyImmediate(cell._wallRightGo);
                cell._wallRightGo = go;
                cell._wallRightGo.SetActive(cell.WallRight);
                break;

            case MoveDirection.Down:
                go.transform.parent = cell.transform;
                go.name = "Down wall";
                go.transform.localPosition = cell._wallDownGo.transform.localPosition;
                go.transform.localRotation = Quaternion.Euler(0, 90, 0);
                UnityEngine.Object.DestroyImmediate(cell._wallDownGo);
                cell._wallDownGo = go;
                cell._wallDownGo.SetActive(cell.WallDown);
                break;

            default:
                throw new ArgumentOutOfRangeException("side");
        }
    }

    /// <summary>
    /// If any side's name is "null", that call removes all four walls, including any built by an
    /// earlier call in this sequence.
    /// </summary>
    public static void SetWallsPrefabs(BralatraCell cell)
    {
        RunnerHelper.SetWall(MoveDirection.Left, cell.PrefabWallLeft, cell);
        RunnerHelper.SetWall(MoveDirection.Right, cell.PrefabWallRight, cell);
        RunnerHelper.SetWall(MoveDirection.Up, cell.PrefabWallUp, cell);
        RunnerHelper.SetWall(MoveDirection.Down, cell.PrefabWallDown, cell);
    }

    /// <summary>
    /// Rebuilds the "Floor" child from "Floors/&lt;name&gt;" after removing any existing one. The
    /// name "null" leaves the cell with no floor.
    /// </summary>
    public static void SetFloor(BralatraCell cell)
    {
        string resource = cell.PrefabFloor;
        if (string.IsNullOrEmpty(resource))
            resource = "default";
        
        var floorTr = cell.transform.FindChild("Floor");
        if (floorTr != null)
            UnityEngine.Object.DestroyImmediate(floorTr.gameObject);
        
        if (resource != "null")
        {
            var holder = Resources.Load("Floors/" + resource, typeof(GameObject)) as GameObject;
            var go = (GameObject)_instantiateFunc(holder);
            go.transform.parent = cell.transform;
            // The child is found by this name, so naming it "Floor" lets the next call find and
            // replace it.
            go.name = "Floor";
            go.transform.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Rebuilds the "Interior" child from cell.Obstacle. An empty name changes nothing and "none"
    /// only removes the current interior. Any other name replaces it with "Interior/&lt;name&gt;",
    /// or with the "NotFound" prefab if that is missing.
    /// </summary>
    public static void SetInterior(BralatraCell cell)
    {
        string resource = cell.Obstacle;
        if (string.IsNullOrEmpty(resource) || resource == "none")
        {
            if (resource == "none")
            {
                var tran = cell.transform.FindChild("Interior");
                if (tran != null)
                {
                    // The editor removes the child at once, while in a player build Destroy only
                    // takes effect at the end of the frame.
                    if (Application.isEditor)
                        UnityEngine.Object.DestroyImmediate(tran.gameObject);
                    else
                        UnityEngine.Object.Destroy(tran.gameObject);
                }
            }
            return;
        }

        {
            var tran = cell.transform.FindChild("Interior");
            if (tran != null)
            {
                if (Application.isEditor)
                    UnityEngine.Object.DestroyImmediate(tran.gameObject);
                else
                    UnityEngine.Object.Destroy(tran.gameObject);
            }
        }

        var holder = Resources.Load("Interior/" + resource, typeof(GameObject)) as GameObject ?? Resources.Load("NotFound", typeof(GameObject)) as GameObject;
        var go = (GameObject)_instantiateFunc(holder);
        go.transform.parent = cell.transform;
        go.name = "Interior";
        go.transform.localPosition = Vector3.zero;
        // Only the yaw comes from cell.Rotation, read as degrees; the prefab's own pitch and roll
        // are kept.
        Vector3 euler = go.transform.localRotation.eulerAngles;
        euler.y = cell.Rotation;
        go.transform.localRotation = Quaternion.Euler(euler);
    }

    /// <summary>
    /// Serialises the cells held in BralatraRoot into a new Segment as newline-separated JSON: one
    /// config line, then one object per cell. Load(Segment, ...) reads the same format.
    /// </summary>
    public static void Save(out Segment segment)
    {
        var sw = new StringWriter();

        // Refreshes the root's index slots before they are read.
        BralatraRoot.Instance.CollectCells();
        var hash = new Hashtable();
        // The config line stores Width + 1, for example 5 for a width of 4. Load skips that line
        // without using its value.
        int cfgMaxY = BralatraRoot.Instance.Width + 1;
        hash.Add("config", cfgMaxY);
        sw.WriteLine(MiniJSON.JsonEncode(hash));

        var cellCoords = new HashSet<Point2>();
        // Scans the fixed 225 index slots of BralatraRoot; a cell at any other index is never saved.
        for (int i = 0; i < 225; i++)
        {
            BralatraCell cell;
            if ((cell = BralatraRoot.Instance[i]) == null)
                continue;
            // When two cells share coordinates, the one at the lower index is saved and later ones
            // are skipped.
            if (cellCoords.Contains(cell.Coords))
            {
                Debug.LogWarning(string.Format("Dublicate cell found. It will be not save. Cell Coords: {0}", cell.Coords));
                continue;
            }
            cellCoords.Add(cell.Coords);
            
            // One Hashtable is cleared and refilled for each cell, so each line holds only that
            // cell's keys.
            hash.Clear();
            // idx is the BralatraRoot slot that the editor restores the cell into.
            hash.Add("idx", i);
            hash.Add("X", cell.Coords.X);
            hash.Add("Y", cell.Coords.Y);
            hash.Add("rotation", cell.Rotation);
            hash.Add("floorName", cell.PrefabFloor);

            // Movable
            if (cell.Movable != null)
            {
                hash.Add("movable", (int)cell.Movable.Group);
            }

            // Special
            if (cell.Special != null)
            {
                // Only the bare type name is written. Load resolves it with Type.GetType, which
                // finds a bare name only for a type with no namespace in the calling assembly or
                // mscorlib.
                hash.Add("special", cell.Special.GetType().Name);
                // The offsets are floats. Load reads them back as double and then narrows them to
                // float.
                hash.Add("sp_offset_x", cell.Special.transform.localPosition.x);
                hash.Add("sp_offset_y", cell.Special.transform.localPosition.y);
                hash.Add("sp_offset_z", cell.Special.transform.localPosition.z);

                if (cell.Special is SpecialTeleport)
                {
                    hash.Add("sp_tp_gr", (int)(cell.Special as SpecialTeleport).Group);
                    hash.Add("sp_tp_cantp", (cell.Special as SpecialTeleport).CanTeleport);
                }
                else if (cell.Special is SpecialFinishRunner)
                {
                    hash.Add("sp_finr_5c", (cell.Special as SpecialFinishRunner).Use5Cells);
                }
                else if (cell.Special is SpecialFan)
                {
                    hash.Add("sp_fan_radius", (cell.Special as SpecialFan).Radius);
                    hash.Add("sp_fan_force", (cell.Special as SpecialFan).Force);
                    hash.Add("sp_fan_angle", (cell.Special as SpecialFan).Angle);
                    hash.Add("sp_fan_noturn", (cell.Special as SpecialFan).NoTurn);
                    hash.Add("sp_fan_nowind", (cell.Special as SpecialFan).NoWind);
                }
                else if (cell.Special is SpecialPulse)
                {
                    hash.Add("sp_tan_rnd", (cell.Special as SpecialPulse).RandomPhaseAtStart);
                    hash.Add("sp_tan_phase", (cell.Special as SpecialPulse).InitPhase);
                    hash.Add("sp_tan_period", (cell.Special as SpecialPulse).PulsePeriod);
                    // The instance id is only a key linking buttons to targets inside this one
                    // file; a switchable interior of the same cell keeps its own under
                    // "interior_switch_id".
                    hash.Add("ISwitchable_id", (cell.Special as SpecialPulse).GetInstanceID());
                }
                else if (cell.Special is SpecialTrack)
                {
                    hash.Add("sp_track_spd", (int)(cell.Special as SpecialTrack).Speed);
                    hash.Add("sp_track_awake", (cell.Special as SpecialTrack).PlayOnAwake);
                    hash.Add("ISwitchable_id", (cell.Special as SpecialTrack).GetInstanceID());
                }
                else if(cell.Special is SpecialButton)
                {
                    hash.Add("sb_lock", (int)(cell.Special as SpecialButton).Lock);
                    hash.Add("sb_state", (cell.Special as SpecialButton).State);
                    hash.Add("sb_timeout", (cell.Special as SpecialButton).Timeout);
                    var t_so = (cell.Special as SpecialButton).Target;
                    if (t_so != null)
                    {
                        // The target is stored as an instance id. Load matches it against the
                        // ISwitchable_id and interior_switch_id values found in the same file.
                        hash.Add("btn_target_id", t_so.SwitchComponent.GetInstanceID());
                    }
                }
            }

            if (!string.IsNullOrEmpty(cell.Obstacle) && cell.Obstacle != "none")
            {
                hash.Add("interior", cell.Obstacle);
                // Expects SetInterior to have built the "Interior" child already; the offset saved
                // is that child's local position.
                var tran = cell.transform.FindChild("Interior");
                Vector3 pos = tran.localPosition;
                hash.Add("interior_offset_x", pos.x);
                hash.Add("interior_offset_y", pos.y);
                hash.Add("interior_offset_z", pos.z);

                var go = tran.GetComponent<InteractiveBarier>();
                if(go)
                {
                    // Kept apart from the special's "ISwitchable_id"; an interior with both
                    // components throws on the duplicate Add.
                    hash.Add("interior_switch_id", go.GetInstanceID());
                }
                var go2 = tran.GetComponent<InteractiveDoorRotating>();
                if (go2)
                {
                    hash.Add("interior_switch_id", go2.GetInstanceID());
                }
            }

            sw.WriteLine(MiniJSON.JsonEncode(hash));
        }

        // Nothing is written to disk here; the text goes only into the new Segment's Data.
        segment = ScriptableObject.CreateInstance<Segment>();
        segment.Data = sw.ToString();

        sw.Close();
        sw.Dispose();
    }

    /// <summary>
    /// Strips the extension at the last '.', so "forest.asset" becomes "forest", then loads
    /// Resources/RunnerSegments/forest. A name with no '.' makes Substring throw. A missing segment
    /// only logs a warning, and the row count from the inner Load is dropped.
    /// </summary>
    public static void Load(string fileName, int offset, Func<UnityEngine.Object, UnityEngine.Object> instantiateFunc)
    {
        fileName = fileName.Substring(0, fileName.LastIndexOf('.'));
        var txt = (Segment)Resources.Load("RunnerSegments/" + fileName, typeof (Segment));
        if (txt == null)
        {
            Debug.LogWarning("RunnerSegment '" + fileName + "' not found.");
            return;
        }
        Load(txt, offset, instantiateFunc);
    }

    /// <summary>
    /// Rebuilds every cell line of the segment with its rows shifted by offset. It returns the
    /// largest saved Y before the shift, so rows 0 to 7 give 7 whatever the offset is, and a
    /// segment with no cell lines gives 0.
    /// </summary>
    public static int Load(Segment txt, int offset, Func<UnityEngine.Object, UnityEngine.Object> instantiateFunc)
    {
        // Stored for SetWall, SetFloor and SetInterior, which CreateCell and the interior step
        // below both call.
        _instantiateFunc = instantiateFunc;
        var reader = new StringReader(txt.Data);
        var teleports = new List<SpecialTeleport>();
        var interSwitches = new Dictionary<int, ISwitchable>(); // runner | ISwitchable id <-> Switchable(any Switchable object - must implement ISwitchable)
        var buttons = new List<SpecialButton>();
        string readLine;
        int maxY = 0;
        float offsetX = 0;
        while ((readLine = reader.ReadLine()) != null)
        {
            if (string.IsNullOrEmpty(readLine))
                continue;
            var hash = (Hashtable) MiniJSON.JsonDecode(readLine);
            // The config line describes no cell, so it is skipped.
            if (hash.ContainsKey("config"))
            {
                if (Application.isPlaying)
                {
                    offsetX = 0;
                }
                continue;
            }
            int x = Convert.ToInt32(hash["X"]);
            int y = Convert.ToInt32(hash["Y"]);
            string floorPrefab = "default";
            // Lines without floorName get the "default" floor.
            if (hash.ContainsKey("floorName"))
            {
                floorPrefab = (string) hash["floorName"];
            }
            // Y is shifted by offset here, but maxY on the next line takes the unshifted value.
            var cell = RunnerHelper.CreateCell(new Point2 (){ X = x, Y = y + offset }, floorPrefab);
            maxY = Mathf.Max(maxY, y);
            cell.transform.localPosition += new Vector3(offsetX, 0, 0);
            // Rotation is set before the special and the interior are built, because both copy it
            // into their yaw.
            cell.Rotation = Convert.ToInt32(hash["rotation"]);
            cell.Parent(BralatraRoot.Instance.transform);
            // In the editor cells go back into their saved BralatraRoot slot; in play mode they are
            // keyed by row-major index, e.g. x 3, y 2, offset 10, width 5 gives 3 + 12*5 = 63.
            // Duplicate keys make Add throw.
            if (!Application.isPlaying)
                BralatraRoot.Instance[Convert.ToInt32(hash["idx"])] = cell;
            else
                SleepRunner.Instance.Cells.Add(x + (y + offset) * SleepRunner.Instance.Width, cell);

            // Movable
            if (hash.ContainsKey("movable"))
            {
                var goItem = new GameObject("MovablePlayer");   // movable obj
                Transform tv = goItem.transform;
                var movable = (MovablePlayer) goItem.AddComponent(typeof (MovablePlayer));
                movable.Group = (MovableGroup) Convert.ToInt32(hash["movable"]);
                tv.Parent(cell.transform);
                tv.localPosition = Vector3.zero;
            }

            // Special
            if (hash.ContainsKey("special"))
            {
                var type = Type.GetType((string) hash["special"]);
                var goItem = new GameObject(type.Name); // special obj
                try
                {
                    cell.Special = (BralatraSpecial) goItem.AddComponent(type);
                    if (type == typeof (SpecialTeleport))
                    {
                        // Teleports are gathered here so they can be paired once the whole segment
                        // is loaded.
                        teleports.Add((SpecialTeleport) cell.Special);
                    }
                }
                catch (Exception ex)
                {
                    Debug.Log(ex.Message);
                }
                cell.Special.Parent(cell.transform);
                Quaternion q = goItem.transform.localRotation;
                Vector3 euler = q.eulerAngles;
                euler.y = cell.Rotation;
                goItem.transform.localRotation = Quaternion.Euler(euler);

                Vector3 localPos = new Vector3();
                // MiniJSON numbers arrive boxed as double. Each one is unboxed to double before
                // narrowing, because casting the boxed value straight to float would throw.
                localPos.x = (float) (double) hash["sp_offset_x"];
                localPos.y = (float) (double) hash["sp_offset_y"];
                localPos.z = (float) (double) hash["sp_offset_z"];
                cell.Special.transform.localPosition = localPos;

                if (cell.Special is SpecialTeleport)
                {
                    (cell.Special as SpecialTeleport).Group = (MovableGroup) Convert.ToInt32(hash["sp_tp_gr"]);
                    (cell.Special as SpecialTeleport).CanTeleport = (bool) hash["sp_tp_cantp"];
                }
                else if (cell.Special is SpecialFan)
                {
                    (cell.Special as SpecialFan).Radius = (float) (double) hash["sp_fan_radius"];
                    (cell.Special as SpecialFan).Force = (float) (double) hash["sp_fan_force"];
                    (cell.Special as SpecialFan).Angle = (float) (double) hash["sp_fan_angle"];
                    (cell.Special as SpecialFan).NoTurn = (bool) hash["sp_fan_noturn"];
                    (cell.Special as SpecialFan).NoWind = (bool) hash["sp_fan_nowind"];
                }
                else if (cell.Special is SpecialPulse)
                {
                    (cell.Special as SpecialPulse).RandomPhaseAtStart = (bool) hash["sp_tan_rnd"];
                    (cell.Special as SpecialPulse).InitPhase = (float) (double) hash["sp_tan_phase"];
                    (cell.Special as SpecialPulse).PulsePeriod = (float) (double) hash["sp_tan_period"];

                    // The saved instance id serves only as a lookup key here. A repeated id within
                    // one file makes Dictionary.Add throw.
                    if (hash.ContainsKey("ISwitchable_id"))
                    {
                        int id = (int) (double) hash["ISwitchable_id"];
                        interSwitches.Add(id, (ISwitchable)(object)cell.Special);
                    }
                }
                else if (cell.Special is SpecialTrack)
                {
                    (cell.Special as SpecialTrack).Speed = (SpecialTrack.RunningTrackSpeed) Convert.ToInt32(hash["sp_track_spd"]);
                    // sp_track_awake is optional; when it is absent, PlayOnAwake keeps whatever
                    // value the new component has.
                    if (hash.ContainsKey("sp_track_awake"))
                    {
                        (cell.Special as SpecialTrack).PlayOnAwake = (bool)hash["sp_track_awake"];
                    }

                    if (hash.ContainsKey("ISwitchable_id"))
                    {
                        int id = (int)(double)hash["ISwitchable_id"];
                        interSwitches.Add(id, (ISwitchable)(object)cell.Special);
                    }
                }
                else if (cell.Special is SpecialFinishRunner)
                {
                    (cell.Special as SpecialFinishRunner).Use5Cells = (bool) hash["sp_finr_5c"];
                }else if (cell.Special is SpecialButton)
                {
                    (cell.Special as SpecialButton).State = (bool)hash["sb_state"];
                    (cell.Special as SpecialButton).Lock = (SpecialButton.LockType)(int)(double)hash["sb_lock"];
                    (cell.Special as SpecialButton).Timeout = (float)(double)hash["sb_timeout"];
                    // Only the id is stored here. The Target is resolved after the loop, because
                    // the target may be on a later line.
                    if (hash.ContainsKey("btn_target_id"))
                    {
                        (cell.Special as SpecialButton).RunnerTargetId = (int) (double) hash["btn_target_id"];
                        buttons.Add(cell.Special as SpecialButton);
                    }
                }

                // The visual model is a prefab copy placed under the special object. Setup runs in
                // both edit and play mode, Init only in play mode.
                var specialModel = (GameObject) _instantiateFunc(cell.Special.GetPrefab());
                specialModel.transform.Parent(cell.Special.transform);
                cell.Special.Setup();

                if (Application.isPlaying)
                {
                    cell.Special.Init();
                }
            }

            if (hash.ContainsKey("interior"))
            {
                // SetInterior reads both Obstacle and cell.Rotation, so both must be set first.
                cell.Obstacle = (string)hash["interior"];
                RunnerHelper.SetInterior(cell);

                Vector3 offsetPos = new Vector3();
                offsetPos.x = (float)(double)hash["interior_offset_x"];
                offsetPos.y = (float)(double)hash["interior_offset_y"];
                offsetPos.z = (float)(double)hash["interior_offset_z"];
                // A freshly created cell has no earlier interior, so this finds the one just
                // built.
                var tr = cell.transform.FindChild("Interior");
                tr.localPosition = offsetPos;

                // Segments saved before the interior had its own key keep it in "ISwitchable_id".
                var idKey = hash.ContainsKey("interior_switch_id") ? "interior_switch_id" : "ISwitchable_id";
                if (hash.ContainsKey(idKey))
                {
                    int id = (int) (double) hash[idKey];
                    // An InteractiveBarier is registered in preference. InteractiveDoorRotating is
                    // checked only when the interior has no barrier.
                    Component go = tr.GetComponent<InteractiveBarier>();
                    if (go != null)
                    {
                        interSwitches.Add(id, (ISwitchable)(object)go);
                    }
                    else
                    {
                        go = tr.GetComponent<InteractiveDoorRotating>();
                        if (go != null)
                        {
                            interSwitches.Add(id, (ISwitchable)(object)go);
                        }
                    }
                }
            }

            // In play mode each cell's rigidbodies are collected first and the cell is then
            // deactivated, so loaded cells start hidden.
            if (Application.isPlaying)
            {
                cell.CollectRigidbodies();
                NGUITools.SetActive(cell.gameObject, false);
            }
        }
        reader.Close();
        reader.Dispose();

        // Each teleport gets an array of every teleport in this segment, itself included;
        // teleports in other segments are not offered.
        foreach (var teleport in teleports)
        {
            teleport.SetOtherSide(teleports.ToArray());
        }

        // Buttons whose target id matches nothing in this segment are left without a Target.
        for (int i=0; i<buttons.Count; ++i)
        {
           if (!interSwitches.ContainsKey(buttons[i].RunnerTargetId))
           {
               continue;
           }
            buttons[i].Target = interSwitches[buttons[i].RunnerTargetId];
        }
        
        // In edit mode only, re-runs the game manager's Awake and rebuilds the root's cell slots
        // so the editor sees the new cells.
        if (Application.isEditor && !Application.isPlaying)
        {
            BralatraGameManager.Instance.Awake();
            BralatraRoot.Instance.CollectCells();
        }
        return maxY;
    }
}
