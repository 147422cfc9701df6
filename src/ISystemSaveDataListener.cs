/*
 * A callback that receives a name when system save data changes.
 */
using UnityEngine;

public interface ISystemSaveDataListener {
    void OnChanged(string name);
}
