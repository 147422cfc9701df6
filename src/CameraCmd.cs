/*
 * Event commands that drive a CharaCamera. Each command parses its arguments from a split script
 * line in its constructor, and its Execute acts on the camera handed in through SetCamera, which
 * must be called first. The warp, follow-character and vibrate commands are ISyncableEvent and
 * return null from Execute, so their whole effect happens during the call. The pan command can
 * yield on the camera's WaitPan, and the wait command returns WaitPan directly.
 */
using System.Collections;
using UnityEngine;

/// <summary> 3Dカメラ操作イベントの基底クラス </summary>
abstract class CameraCmd : EventCmd {
    /// <summary>
    /// Null until SetCamera runs, and every Execute below dereferences it.
    /// </summary>
    protected CharaCamera cam;

    public void SetCamera(CharaCamera c) {
        this.cam = c;
    }
}


/// <summary> 3Dカメラをワープさせる </summary>
class CameraPositionCmd : CameraCmd, ISyncableEvent {
    /// <summary>
    /// Row, column and height come from script tokens 1 to 3 and are converted by FriendsApp.ToXYZ
    /// only when the command executes.
    /// </summary>
    float r, c, h;
    public CameraPositionCmd(string[] cmdline) {
        r = float.Parse(cmdline[1]);
        c = float.Parse(cmdline[2]);
        h = float.Parse(cmdline[3]);
    }

    public override IEnumerator Execute() {
        cam.SetTarget(FriendsApp.ToXYZ(r, c, h), panSpeed: null);
        return null;
    }
}


/// <summary> 3Dカメラを指定した位置までパンさせる </summary>
class CameraPanCmd : CameraCmd {
    /// <summary>
    /// An offset in row/column/height units, added to the camera's current position rather than
    /// used as an absolute target.
    /// </summary>
    Vector3Int deltaQ;
    float panSpeed = 1;
    bool wait = true;
    public CameraPanCmd(string[] cmdline, bool wait) {
        this.deltaQ = new Vector3Int(int.Parse(cmdline[1]), int.Parse(cmdline[2]), int.Parse(cmdline[3]));
        // The fifth token is optional: "slow" gives 0.5, a number is used as it is, and anything
        // else keeps the default of 1.
        if (cmdline.Length >= 5) {
            // パン速度
            if (cmdline[4] == "slow") {
                panSpeed = 0.5f;
            }
            else if (float.TryParse(cmdline[4], out var f)) {
                panSpeed = f;
            }
        }
        this.wait = wait;
    }

    public override IEnumerator Execute() {
        cam.SetTarget(cam.gameObject.transform.position + FriendsApp.ToXYZ(deltaQ), panSpeed);
        // With wait false, the command ends as soon as the pan starts, and a later
        // CameraWaitPanCmd can wait for it.
        if (wait) {
            yield return cam.WaitPan();
        }
    }
}


/// <summary> 3Dカメラを指定したキャラまでパンさせる </summary>
class CameraPanCharaCmd : CameraCmd, ISyncableEvent {
    CharaReference target;
    public CameraPanCharaCmd(string cmdline, CharaReference fenec, CharaReference araisan) {
        // "f" and "a" select one of the two passed references; any other token leaves the target
        // null.
        if (cmdline == "f") {
            target = fenec;
        }
        else if (cmdline == "a") {
            target = araisan;
        }
        else {
            target = null;
        }
    }

    public override IEnumerator Execute() {
        cam.Follow(target.Value.gameObject);
        return null;
    }
}


/// <summary> 現在パン中の3Dカメラを待つ </summary>
class CameraWaitPanCmd : CameraCmd {
    public override IEnumerator Execute() {
        return cam.WaitPan();
    }
}

/// <summary> 3Dカメラを振動させる </summary>
class CameraVibCmd : CameraCmd, ISyncableEvent {
    float sec;
    public CameraVibCmd(string cmdline) {
        sec = float.Parse(cmdline);
    }

    public override IEnumerator Execute() {
        cam.Vibrate(sec, 2);
        return null;
    }
}
