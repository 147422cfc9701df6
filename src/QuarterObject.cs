/*
 * Base component for an object placed on the quarter grid, registered in the static AllObjects set
 * from Awake until OnDestroy. Moves go through SetPosQ, which stores row, column and height in
 * posQ, snaps the rendered local position, and then runs the height-change soak check. Busy and
 * Idle count work, and ActionCoroutine wraps a coroutine with both. A delayDelete object is
 * destroyed when the count returns to zero. Lighting feeds a change detector, so body color and
 * shadow are recomputed only when the light value changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class QuarterObject : MonoBehaviour , IIdlingObject
{
	public static HashSet<QuarterObject> AllObjects { get; } = new HashSet<QuarterObject>();

	/// <summary>
	/// 四半整数、元のポジション。
	///　直接write不可、SetPosQを使うこと（描画ポジションにも反映される)
	/// </summary>
	public Vector3 posQ;
	private ChangeDetector<float> upDownDetector = new ChangeDetector<float>(-1);


	/// <summary>
	/// x is the row, y the column and z the height, each rounded to the nearest integer.
	/// </summary>
	public int R { get { return Mathf.RoundToInt(posQ.x); } }
	public int C { get { return Mathf.RoundToInt(posQ.y) ;} }
	public int H { get { return Mathf.RoundToInt(posQ.z) ;} }
	public Direction Dir { get; protected set; } = Direction.DL; 


	private ChangeDetector<float> lightDetector = new ChangeDetector<float>(-999);
	private Color bodyColor = new Color(1f, 1f, 1f, 1f);
	private float shadowAlpha = 1f;
    private float lighting = 0;
    [SerializeField]
	private int charaId;
	
    /// <summary>
    /// ONならIdleになった時に削除する。
    /// </summary>
    public bool delayDelete;


	void Awake(){
		AllObjects.Add(this);
		if(charaId > 0){
			SetCharaID(charaId);
		}
	}

	void OnDestroy(){
		ReleaseCharaID();
		AllObjects.Remove(this);
	}

	/// <summary>
	/// The previous id is released before the new one is stored. An id of zero or less clears it
	/// without notifying children, and the notified children include inactive ones.
	/// </summary>
	public void SetCharaID(int id)
	{
		ReleaseCharaID();
		charaId = id ;
		if(charaId > 0 ){
			foreach( var ihci in GetComponentsInChildren<IHaveCharaId>(true)){
				ihci.SetCharaID(charaId);
			}
		}
	}

	void ReleaseCharaID()
	{
		if(charaId > 0){
			SingletonBehaviour<PopIdentifierPublisher>.Instance.Unlock(charaId);
			charaId = 0 ;
		}
	}


	public virtual float Temperature { get; }


	public bool IsIdling => BusyCount == 0;

	public int BusyCount { get; private set; }

	public void Busy() {
		BusyCount++;
	}

	public void Idle() {
		BusyCount--;
		// When delayDelete is set, the Idle call that brings the count back to zero destroys the
		// game object.
		if(IsIdling && delayDelete){
			Destroy(gameObject);
		}
	}

	protected void EndIdling(){
		// Coroutines are stopped first so that a pending StartAction_ cannot call Idle again after
		// the count has been drained.
		StopAllCoroutines();
		while(!IsIdling){
			Idle();
		}
	}

	/// <summary>
	/// 移動時はこれを使う。
	/// 指定された成分だけposQを更新し、描画位置に反映する
	/// </summary>
	public void SetPosQ(float? r = null, float? c = null, float? h = null){
		if(r != null) {
			posQ.x = r.Value;
		}
		if(c != null) {
			posQ.y = c.Value;
		}
		if(h != null) {
			posQ.z = h.Value;
		}
		UpdatePos();
	}

	/// <summary>
	/// ワープなどで位置をまとめて指定する時用
	/// </summary>
	public void SetPosQ(Vector3 pos){
		posQ = pos;
		UpdatePos();
	}

	void UpdatePos(){
		Vector3 xyz = posQ.ToXYZ(FriendsApp.ZOffsetOrder.Unknown);
		// Only the converted x and y are rounded to whole units; z is kept as computed.
		xyz.x = Mathf.Round(xyz.x);
		xyz.y = Mathf.Round(xyz.y);
		gameObject.transform.localPosition = xyz;
		OnPosUpdated(posQ);
	}

    /// <summary>
    /// 高さが変わった時に水中か判定し、浸水表示を切り替える
    /// </summary>
	protected virtual void OnPosUpdated(Vector3 quarter){
        if(upDownDetector.Update(quarter.z)){
            bool inWater = DungeonEngine.ctrl?.InWater(quarter) ?? false;
            var soak = GetComponentInChildren<SoakMaskParts>(true);
            // Soaking is toggled only when the current state differs. InWater counts as false when
            // no controller exists.
            if(soak != null && soak.IsSoaked != inWater) {
                soak.Soak(inWater ? 1 : 0 );
                OnSoakChanged(inWater);
            }
        }
	}

    protected virtual void OnSoakChanged(bool inWater) {
    }

	public Direction? DirectionTo(QuarterObject target){
		if(target == null){
			return null;
		}
		return DirectionTo(target.posQ.x, target.posQ.y);
	}

	public Direction? DirectionTo(float r, float c){
		float dx = r - posQ.x;
		float dy = c - posQ.y;
		if(dx == 0 && dy == 0){
			//同じ位置なら向きなし
			return null ;
		}
		return DirectionExt.FromRC(dx,dy);
	}


    public void Lighting(float lighting , bool inFrame)
    {
        this.lighting = lighting;
        OnLighting(this.lighting, inFrame);
        if(lightDetector.Update(this.lighting)){
            UpdateColor(this.lighting , ref bodyColor , ref shadowAlpha);
        }
    }

    protected void InvalidateLightCache(){
        // Feeds in the same -999 the detector starts with, so the next Lighting value registers as
        // a change and the colors are recomputed.
        lightDetector.Update(-999);
    }

	protected virtual void OnLighting(float lighting , bool inFrame){
	}

	/// <summary>
	/// このオブジェクトが光源か。
	/// </summary>
	public virtual bool TryGetHavingLight(out float lightRadius , out float offsetHeight)
	{
		lightRadius = 0;
		offsetHeight = 0;
		var light = GetComponent<DungeonLight>();
		if(light == null || !light.isActiveAndEnabled || light.radius <= 0){
			return false;
		}
		lightRadius = light.radius ;
		offsetHeight = light.offsetHeight;
		return true;
	}

	public virtual Color BodyColor { get { return bodyColor; } }
	public virtual float ShawdowAlpha { get { return shadowAlpha; } }

	protected virtual void UpdateColor(float light ,  ref Color body , ref float shadow)
	{
		// Light is doubled and capped, so 0.3 gives grey 0.6 and any value of 0.5 or more gives
		// full white. A light of 0 makes the body fully transparent, and shadow alpha follows the
		// light directly.
		float c = Mathf.Min(light * 2f, 1f);
		bodyColor.r = c;
		bodyColor.g  = c;
		bodyColor.b  = c;
		bodyColor.a = light == 0 ? 0 : 1 ;
		shadowAlpha = light;
	}


	public void ActionCoroutine(IEnumerator coroutine){
		StartCoroutine(StartAction_(coroutine));

	}

	IEnumerator StartAction_(IEnumerator coroutine){
		Busy();
		// Busy is held until the wrapped coroutine finishes, so IsIdling stays false for the whole
		// action.
		yield return coroutine;
		Idle();
	}

	public void Fade(bool fadeIn)
	{
		foreach(var sp in  GetComponentsInChildren<SpriteParts>())
		{
			sp.SetFadeAlpha( fadeIn ? 1 : 0);
		}
	}

	public bool IsFadeOut() 
	{
		var body = GetComponentInChildren<BodyParts>();
		return body != null && body.GetFadeAlpha() == 0;
	}

}
