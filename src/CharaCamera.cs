using System.Collections;
using UnityEngine;

/// <summary>キャラクターカメラ</summary>
public class CharaCamera : MonoBehaviour
{
    [SerializeField] GameObject targetObj = null;
    /// <summary>
    /// Nullable fields are not serialized by Unity, so these never show in the Inspector.
    /// </summary>
    [SerializeField] Vector3? targetPos = null;
    [SerializeField] float? panSpeed = null;
    [SerializeField] int objectOffset = 20;
    [SerializeField] bool testInFrame = true;

    /// <summary>
    /// Unrounded camera position; keeps slow pans moving, since the rounded transform would cancel
    /// a step under half a unit.
    /// </summary>
    Vector3? posf;
    Vector3 CamPos => posf ?? transform.position;

    Vector3? target
    {
        get
        {
            if (targetObj != null)
            {
                var pos = targetObj.transform.position;
                // Aims above the object's pivot by objectOffset units.
                pos.y += objectOffset;            // 足元の補正
                return pos;
            }
            else if (targetPos.HasValue)
            {
                return targetPos;
            }

            return null;
        }
    }

    /// <summary>ゆれの終了時刻</summary>
    System.DateTime? vibrationEndTime;

    /// <summary>ゆれの幅</summary>
    float vibrationWidth = 2;

    /// <summary>カメラの範囲</summary>
    VisibleArea area;

    /// <summary>座標を更新する</summary>
    public void UpdatePos()
    {
        Vector3? target = this.target;
        if (!target.HasValue) return;

        // カメラ中心がターゲットを指すように移動する
        Vector3 pos = CamPos;
        bool updated = false;
        // Vector3 equality is approximate, so being very close counts as arrived.
        if (pos != target)
        {
            // panSpeed が null なら即時移動
            if (panSpeed == null) pos = target.Value;
            else
            {
                // z軸は別に扱う
                pos.z = target.Value.z;

                float d = FriendsUtil.Dt(1) * panSpeed.Value;
                pos = Vector3.MoveTowards(pos, target.Value, d);
            }

            // Shake is applied after this, so it never goes into posf and never builds up.
            posf = pos;
            updated = true;
        }

        // ゆれ有効の場合
        if (vibrationEndTime != null)
        {
            // Uses wall-clock time, so the shake is not slowed by the game's time step.
            var lag = (vibrationEndTime.Value - System.DateTime.Now).TotalMilliseconds;
            if (lag > 0)
            {
                AddViberation(lag, vibrationWidth, ref pos);
            }
            else
            {
                StopVibration();
            }

            updated = true;
        }

        // A camera that has arrived and isn't shaking keeps its transform and visible area.
        if (!updated) return;

        // 座標の決定
        pos.x = Mathf.Round(pos.x);
        pos.y = Mathf.Round(pos.y);
        pos.z = transform.position.z;
        transform.position = pos;

        // 範囲の決定
        area.minX = pos.x - FriendsApp.windowAspectW / 2;
        area.maxX = pos.x + FriendsApp.windowAspectW / 2;
        area.minY = pos.y - FriendsApp.windowAspectH / 2;
        area.maxY = pos.y + FriendsApp.windowAspectH / 2;
    }

    /// <summary>指定したオブジェクトを中心に移動する</summary>
    /// <param name="target">ターゲット</param>
    public void Follow(GameObject target, float? panSpeed = null)
    {
        this.targetObj = target;
        this.targetPos = null;
        this.panSpeed = panSpeed;

        UpdatePos();
    }

    /// <summary>指定した座標を中心に移動する</summary>
    /// <param name="pos">ターゲット座標</param>
    public void SetTarget(Vector3 pos, float? panSpeed = null, bool addOffset = false)
    {
        this.targetObj = null;
        if (addOffset) pos.y += objectOffset;
        this.targetPos = pos;
        this.panSpeed = panSpeed;

        UpdatePos();
    }

    /// <summary>移動終了まで待つ</summary>
    /// <returns>終了コルーチン</returns>
    public IEnumerator WaitPan()
    {
        return new WaitUntil(() =>
        {
            Vector3? target = this.target;
            if (target == null) return true;

            Vector3 pos = CamPos;
            // Compares rounded x and y as UpdatePos writes them; z is ignored.
            if (Mathf.Round(pos.x) == Mathf.Round(target.Value.x)
                &&
                Mathf.Round(pos.y) == Mathf.Round(target.Value.y)) return true;

            return false;
        });
    }

    public bool HasTarget()
    {
        return targetObj != null || targetPos.HasValue;
    }

    public IEnumerator Zoom(Vector3 target, float ratio)
    {
        // ターゲット指定を解除して停止する
        targetObj = null;
        // Clearing the targets makes UpdatePos return at once, so following can't fight the zoom.
        targetPos = null;    // Vector3? への代入でnullも使える

        var spos = transform.position;
        var epos = target;
        epos.z = spos.z; // z軸は変えない

        float sw = FriendsApp.windowAspectH / 2;
        // ratio 2 halves the orthographic size, which doubles magnification; ratio must be
        // non-zero.
        float ew = sw / ratio;

        var cam = GetComponent<Camera>();
        float v = 0f;
        while (v < 1)
        {
            v = Mathf.MoveTowards(v, 1, FriendsUtil.Dt(10));
            cam.orthographicSize = Mathf.Lerp(sw, ew, v);

            // Sets the transform and posf together, so a new pan starts from here.
            var pos = Vector3.Lerp(spos, epos, v);
            transform.position = pos;
            posf = pos;

            yield return null;
        }
    }

    /// <summary>指定された時間だけガクガク震える</summary>
    public void Vibrate(float duration_sec, float width = 2)
    {
        var now = System.DateTime.Now;

        vibrationEndTime = now.AddSeconds(duration_sec);
        vibrationWidth = width;
    }

    /// <summary>震えを止める</summary>
    public void StopVibration()
    {
        vibrationEndTime = null;
    }

    /// <summary>ガクガクの計算を加える</summary>
    /// <param name="ms">残り時間[ms]</param>
    /// <param name="width">振幅の最大値</param>
    /// <param name="pos">補正元座標（参照）</param>
    void AddViberation(double ms, float width, ref Vector3 pos)
    {
        // Uses remaining time as the phase: each 10 ms of countdown is one radian, so one wobble
        // takes about 63 ms, rounded to whole units.
        int offset = Mathf.RoundToInt(width * Mathf.Sin((float)ms / 10.0f));
        pos.y += offset;
    }

    /// <summary>
    /// 指定した座標がカメラ範囲内にあるかどうか判定する
    /// </summary>
    public bool IsInFrame(int r, int c, int minHeight, int maxHeight)
    {
        Vector3 pos = FriendsApp.ToXYZ(r, c);

        // 指定した座標が左右カメラ外なら不可視
        if (pos.x + 20 < area.minX) return false;
        if (pos.x - 20 > area.maxX) return false;

        // 指定した座標の最高点が下カメラ外なら不可視
        float value = FriendsApp.ToOffsetY(maxHeight);
        // Checks the tile's top, raised by maxHeight, against the bottom of the view.
        if (pos.y + 20 + value < area.minY) return false;

        // 指定した座標の最低点が上カメラ外なら不可視
        value = FriendsApp.ToOffsetY(minHeight);
        // Checks the tile's base, raised by minHeight, against the top of the view.
        if (pos.y + value > area.maxY) return false;

        // フレーム内
        return true;
    }

    /// <summary>カメラ中心からの offset をカメラの長辺半分を単位にしたベクトル値に</summary>
    /// <param name="posQ">対象座標</param>
    public Vector2 EvalFromCenter(Vector3 posQ)
    {
        var d = FriendsApp.ToXYZ(posQ) - transform.position;

        // ±1 puts the point on the view's edge on that axis; beyond ±1 is off screen.
        d.x /= (FriendsApp.windowAspectW / 2);
        d.y /= (FriendsApp.windowAspectH / 2);

        return d;
    }


    /// <summary>カメラの範囲</summary>
    struct VisibleArea
    {
        /// <summary>X左端座標</summary>
        public float minX;

        /// <summary>X右端座標</summary>
        public float maxX;

        /// <summary>Y下端座標</summary>
        public float minY;

        /// <summary>Y上端座標</summary>
        public float maxY;
    }
}
