/*
 * Serializable record of one animator state: its layer, names, tag and their hashes, all set
 * through the constructor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class MecanimStateDataEntry {
    public int Layer;
    public string Name;
	public string UniqueName;
    public string Tag;
	public int UniqueNameHash;
    public int TagHash;

    public MecanimStateDataEntry(int layer, string name, string uniqueName, string tag, int uniqueNameHash, int tagHash) {
        Layer = layer;
        Name = name;
		UniqueName = uniqueName;
        Tag=tag;
        UniqueNameHash=uniqueNameHash;
        TagHash=tagHash;
    }

    /// <summary>
    /// Returns the text before the first '.', so "Base Layer.Run" gives "Base Layer". A name with
    /// no dot is returned whole.
    /// </summary>
    public string GetUniquePartOfName() {
        int resultLength = UniqueName.IndexOf('.');
        if (resultLength != -1) {
            return UniqueName.Remove(resultLength);
        } else {
            return UniqueName;
        }
    }
}
