/*
 * Moves and draws roles on the tile map. RoleController keeps the grid position pos and the
 * transform in step each frame, in the direction set by adjustPosType, and refreshes the
 * DynamicUnit depth after each change. The RoleMover it adds in Awake drives pos along a straight
 * line or a routed path. RoleController3D renders a 3D model in a separate space, turns it with a
 * tween when the facing changes, and forwards item calls to Role3DRenderSpace. RoleItemAlphaShow
 * and RoleItemAlphaHide fade an item's renderers in or out over a set time.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

[AddComponentMenu("Game/RoleController")]
public class RoleController : MonoBehaviour {

	[System.NonSerialized] public Animator m_animator;

	[System.NonSerialized] public Position lookAt;
	[System.NonSerialized, HideInInspector] public Transform dialogTrans;

	public TiledMap.DynamicUnit dynamicUnit;
	public int depthOffset;
	protected RoleMover m_roleMover;
	
	public Vector2 pos = new Vector2();

	/// <summary>
	/// None leaves both values alone, ByTransform derives pos from the transform, and ByPosition
	/// places the transform from pos.
	/// </summary>
	public enum AdjustType {
		None,
		ByTransform,
		ByPosition,
	}
	
	public AdjustType adjustPosType = AdjustType.ByPosition;
	/// <summary>
	/// Last values seen by UpdateRolePosition; a change from these triggers the sync.
	/// </summary>
	private Vector2 m_lastPos = new Vector2();
	private Vector3 m_lastLocalPos = new Vector3();
	public int CurrentAnimation {
		get;
		protected set;
	}

	protected virtual void InitImpl()
	{
	}
	protected virtual void UpdateImpl()
	{
	}

	protected virtual void Awake()
	{
		AddRoleMover();
	}

	void Start()
	{
		// Setting the last position to (-1,-1) makes the first ByPosition check place the
		// transform, unless pos is itself (-1,-1).
		m_lastPos.x = -1;
		m_lastPos.y = -1;
		UpdateDepth();
		UpdateRolePosition();

		InitImpl();
	}



	protected void Update()
	{
		UpdateRolePosition();
		UpdateImpl();
	}

	private void UpdateRolePosition()
	{
		switch (adjustPosType) {
		case AdjustType.ByTransform:
			if (transform.localPosition != m_lastLocalPos) {
				m_lastLocalPos = transform.localPosition;
				UpdatePosition ();
			}
			break;
		case AdjustType.ByPosition:
			if (pos != m_lastPos) {
				m_lastPos = pos;
				UpdateTransform ();
			}
			break;
		}
	}

	public virtual void UpdateTransform()
	{
		// Converts the grid position to a local position through the main map, then recomputes
		// depth, since the depth is taken from the transform.
		transform.localPosition = MapGlobal.MainMap.GetGridTransformPos(pos);
		UpdateDepth();
	}

	public void UpdatePosition()
	{
		pos = MapGlobal.MainMap.GetGridPos (transform);
		UpdateDepth();
	}

	public virtual void UpdateDepth()
	{
		// With BuildingDepth45 the depth is computed against the main map with zero offsets, and
		// depthOffset is not used.
		if (CustomConfig.BuildingDepth45)
			dynamicUnit.SetDepth (MapUtil.GetDepthByTransform (transform, MapGlobal.MainMap, 0, 0));
		else
			dynamicUnit.SetDepth (MapUtil.GetDepthByTransform (transform, depthOffset));
	}
	
	public virtual void LookAt(Vector2 lookDir)
	{
		// Each axis is reduced to its sign, so (0.3, -2) gives lookAt (1, -1) and a zero component
		// stays 0.
		int x = 0;
		int y = 0;
		if (lookDir.x > 0)
			x = 1;
		if (lookDir.x < 0)
			x = -1;
		if (lookDir.y > 0)
			y = 1;
		if (lookDir.y < 0)
			y = -1;
		lookAt = new Position (x, y);
	}

	protected PlayMakerFSM LoadFsm(string path)
	{
		GameObject prefab = Resources.Load<GameObject> (path);
		GameObject fObj = GameObject.Instantiate(prefab) as GameObject;
		// Instantiate names the clone with a "(Clone)" suffix; renaming keeps the prefab name. The
		// FSM object is parented to this role.
		fObj.name = prefab.name;
		fObj.transform.parent = transform;
		PlayMakerFSM fsm = fObj.GetComponent<PlayMakerFSM>();
		return fsm;
	}
	public virtual void ChangeAnimState(int anim)
	{
		// The value is recorded even when no Animator is set; the Animator receives it through its
		// "state" integer parameter.
		CurrentAnimation = anim;
		if (m_animator != null)
		{
			m_animator.SetInteger("state", anim);
		}
	}

	public virtual GameObject GetRenderTarget()
	{
		return null;
	}

	public virtual int CommonToSpecifyAnimationValue(ERoleAnimCommon v)
	{
		return (int)v;
	}

	public virtual bool TestRouting()
	{
		return false;
	}

	protected virtual void AddRoleMover()
	{
		// Overrides can add a different mover component.
		m_roleMover = gameObject.AddComponent<RoleMover>();
	}
}

public class RoleController2D : RoleController
{
	public override GameObject GetRenderTarget ()
	{
		return gameObject;
	}
}

public class RoleController3D : RoleController
{
    [HideInInspector]
    public PlayMakerFSM idleFsm;

	public RawImage roleRenderTexture;
	public Transform shadow;

	public Transform lowPerformanceShadow;
	public Transform highPerformanceShadow;
	[System.NonSerialized] public Role3DRenderSpace role3DRenderSpace;

	protected GameObject idlePrefab;

	private PrefabRef prefabRef;

	private Transform m_roleTransform;

	/// <summary>
	/// The parent of the Role transform is the clone made in InitRenderTarget; it is what
	/// GetRenderTarget returns and what OnDestroy removes.
	/// </summary>
	public GameObject RenderTargetGameObject
	{
		get {
			return m_roleTransform.parent.gameObject;
		}
	}

	protected TweenRotation m_rotation;
	
	[HideInInspector]
	public bool IdleFsmEnable
	{
		get {
			return idleFsm != null;
		}
		// Turning on loads the idle FSM only if none exists, and turning off destroys its object;
		// setting the current value again changes nothing but is still logged.
		set
		{
			if (value && idleFsm == null)
			{
				LoadIdleFsm();
			}
			if (!value && idleFsm != null)
			{
				GameObject.Destroy(idleFsm.gameObject);
				idleFsm = null;
			}
			SingletonClass<RoleLog>.Singleton.AddLog(gameObject.name, "IdleFsmEnable " + value);
		}
	}
	protected override void Awake ()
	{
		// base.Awake adds the mover; InitRenderTarget must run next because the rotation lookup
		// below uses m_roleTransform.
		base.Awake ();

		prefabRef = GetComponent<PrefabRef> ();
		InitRenderTarget ();

		m_rotation = m_roleTransform.GetComponent<TweenRotation>();
		if (m_rotation != null) {
			m_rotation.enabled = false;
		}

		// Shows the low-performance shadow and hides the other on slow devices, and the reverse
		// otherwise.
		if (CastleEnviroment.Instance.LowPerformance)
		{
			if (lowPerformanceShadow != null)
				lowPerformanceShadow.gameObject.SetActive(true);
			if (highPerformanceShadow != null)
				highPerformanceShadow.gameObject.SetActive(false);
		} else {
			if (lowPerformanceShadow != null)
				lowPerformanceShadow.gameObject.SetActive(false);
			if (highPerformanceShadow != null)
				highPerformanceShadow.gameObject.SetActive(true);
		}
	}

	protected override void InitImpl ()
	{
		LoadIdleFsm();
	}

	protected void OnDestroy()
	{
		// The render clone and the shadow are destroyed together with the role.
		GameObject.Destroy(m_roleTransform.parent.gameObject);
		if (shadow != null)
			GameObject.Destroy(shadow.gameObject);
	}

	private void Update()
	{
		base.Update ();
		if (shadow != null)
		{
			// The shadow follows the RawImage that shows the rendered model rather than the role
			// transform.
			shadow.position = roleRenderTexture.transform.position;
		}
	}

	protected virtual void InitRenderTarget()
	{
		GameObject clone = prefabRef.LoadAtRenderTarget ();

		clone.transform.localScale = Vector3.one;
		if (MapGlobal.Instance != null)
		{
			// Each clone gets its own x slot at 10000 + 2000 × index, so the role with index 2
			// sits at x = 14000; the counter is then raised for the next one.
			clone.transform.localPosition = new Vector3 (10000 + 2000 * MapGlobal.Instance.current3DRoleIndex, 0, 0);
			MapGlobal.Instance.current3DRoleIndex ++;
		}
		else
		{
			clone.transform.localPosition = Vector3.zero;
		}
		
		// find Role
		m_roleTransform = clone.transform.Find ("Role");
		m_animator = m_roleTransform.GetChild(0).gameObject.GetComponent<Animator>();
		role3DRenderSpace = clone.GetComponent<Role3DRenderSpace>();
	}

	public override void LookAt(Vector2 lookDir)
	{
		base.LookAt (lookDir);
		// The 2D direction becomes a 3D point beside the model, with map y on the x axis and map x
		// on the z axis, for Transform.LookAt.
		Vector3 pos = new Vector3 (lookDir.y, 0, lookDir.x);
		pos += m_roleTransform.position;

		if (m_rotation != null) {
			// preprocess the degrees
			Vector3 rot1 = m_roleTransform.localRotation.eulerAngles;

			// set the look at rotation
			m_roleTransform.LookAt(pos);
			// preprocess the degrees
			Vector3 rot2 = m_roleTransform.localRotation.eulerAngles;
			
			// Both yaws are brought into 0 to 360, then the target is shifted by 360 so the turn
			// takes the short way. Example: from 350 to 10 the difference is -340, so the target
			// becomes 370 and the turn is 20 degrees.
			float investY = rot1.y;
			float targetY = rot2.y;
			
			while (investY < 0)
			{
				investY += 360;
			}
			while (targetY < 0)
			{
				targetY += 360;
			}
			while (investY > 360)
			{
				investY -= 360;
			}
			while (targetY > 360)
			{
				targetY -= 360;
			}
			
			if (targetY - investY > 0 && targetY - investY > 180)
			{
				targetY -= 360;
			}
			
			if (targetY - investY < 0 && targetY - investY < -180)
			{
				targetY += 360;
			}

			if (Mathf.Abs( rot2.y - rot1.y ) > 180)
			{
				rot2 = new Vector3(0, rot2.y - 360, 0);
			}

			rot1 = new Vector3(0, investY, 0);
			rot2 = new Vector3(0, targetY, 0);

			m_roleTransform.localRotation = Quaternion.Euler(rot1);

			// Turning takes 0.1 s per 45 degrees; the 20-degree turn above lasts about 0.044 s and
			// a 180-degree turn lasts 0.4 s.
			m_rotation.duration = Mathf.Abs (rot2.y - rot1.y) / 45f * 0.1f;

			if (rot2.y > rot1.y)
			{
				m_rotation.from = rot1;
				m_rotation.to = rot2;
				m_rotation.enabled = true;
				m_rotation.direction = AnimationOrTween.Direction.Forward;
				m_rotation.ResetToBeginning();
				m_rotation.PlayForward();
			}
			else
			{
				// For a falling angle, from and to are swapped and the tween plays in reverse, so
				// it still runs from the current yaw to the target.
				m_rotation.from = rot2;
				m_rotation.to = rot1;
				m_rotation.enabled = true;
				m_rotation.direction = AnimationOrTween.Direction.Reverse;
				m_rotation.ResetToBeginning();
				m_rotation.PlayReverse();
			}
		} else {
			m_roleTransform.LookAt(pos);
		}
	}

	public GameObject LoadItem(GameObject prefab)
	{
		return role3DRenderSpace.LoadItem (prefab);
	}

	public GameObject LoadEffect(GameObject prefab)
	{
		return role3DRenderSpace.LoadEffect (prefab);
	}

	public void DestroyAllItems()
	{
		role3DRenderSpace.DestroyAllItems();
	}
	
	public override GameObject GetRenderTarget()
	{
		return RenderTargetGameObject;
	}
	
	protected virtual void LoadIdleFsm()
	{}

	protected virtual void LoadIdlePrefab()
	{}
	
	public override void UpdateDepth()
	{
		// Unlike the base class, the flat case takes no depthOffset and adds 100.
		if (CustomConfig.BuildingDepth45)
			dynamicUnit.SetDepth (MapUtil.GetDepthByTransform (transform, MapGlobal.MainMap, 0, 0));
		else
			dynamicUnit.SetDepth (MapUtil.GetDepthByTransform (transform, 0) + 100);
	}

	public void ChangeDepth(int depth)
	{
		// The extra depth applies only in the non-45 case; with BuildingDepth45 the argument has
		// no effect.
		if (CustomConfig.BuildingDepth45)
			dynamicUnit.SetDepth (MapUtil.GetDepthByTransform (transform, MapGlobal.MainMap, 0, 0));
		else
			dynamicUnit.SetDepth (MapUtil.GetDepthByTransform (transform, 0) + 100 + depth);
	}

	public void SetActive(bool b)
	{
		gameObject.SetActive (b);
		if (shadow != null)
			shadow.gameObject.SetActive (b);
	}
}

public abstract class RoleItemAlpha: MonoBehaviour {
	/// <summary>
	/// Renderers of the item and all its descendants, filled by FindRenderers in Awake.
	/// </summary>
	private List<Renderer> m_itemRenderers = new List<Renderer>();
	public Action finishCb;
	public float time = 1;
	
	protected void SetItemAlpha(float f)
	{
		for (int i = 0; i < m_itemRenderers.Count; i ++)
		{
			Renderer r = m_itemRenderers[i];

			// The alpha is written to the shared material under both "Alpha" and "_Alpha", so
			// shaders using either property name fade.
			r.sharedMaterial.SetFloat ("Alpha", f);
			r.sharedMaterial.SetFloat ("_Alpha", f);
		}
	}
	protected void FindRenderers(Transform trans)
	{
		Renderer r = trans.GetComponent<Renderer>();
		if (r != null)
			m_itemRenderers.Add(r);
		for (int i = 0; i < trans.childCount; i ++)
		{
			FindRenderers(trans.GetChild(i));
		}
	}
}
public class RoleItemAlphaHide: RoleItemAlpha {
	private bool isShow = true;
	private float _time = 0;
	private void Awake()
	{
		FindRenderers(transform);
		SetItemAlpha (1);
		isShow = true;
		_time = 0;
	}

	private void Update()
	{
		if (isShow)
		{
			_time += Time.deltaTime;
			
			// Once the elapsed time passes the duration it is clamped, so the last alpha is
			// exactly 0. Example: with time 1, alpha is 0.5 after half a second. Destroy takes
			// effect after the frame, so the alpha update below still runs.
			if (_time > time)
			{
				isShow = false;
				_time = time;
				Destroy(gameObject);
				if (finishCb != null)
					finishCb();
			}
			SetItemAlpha(1 - _time / time);
		}
	}
}
public class RoleItemAlphaShow: RoleItemAlpha {
	private bool isShow = true;
	private float _time = 0;
	private void Awake()
	{
		FindRenderers(transform);
		SetItemAlpha (0);
		isShow = true;
		_time = 0;
	}
	
	private void Update()
	{
		if (isShow)
		{
			_time += Time.deltaTime;
			
			if (_time > time)
			{
				isShow = false;
				_time = time;
				if (finishCb != null)
					finishCb();
			}
			// Alpha rises from 0 to 1 over time; after finishing the component stays on the item
			// but stops updating.
			SetItemAlpha(_time / time);
		}
	}
}


[AddComponentMenu("Game/RoleMover")]
public class RoleMover : MonoBehaviour
{


	/// <summary>
	/// Destination in grid coordinates; with isRouting it is routed through the map, otherwise
	/// reached in a straight line.
	/// </summary>
	public Vector2 target = new Vector2();
	
	/// <summary>
	/// Waypoints in map-centred coordinates; routingIndex points at the one being approached.
	/// </summary>
	public List<Position> routing = new List<Position>();
	
	public Vector2 directTarget;
	
	public bool isRouting = false;
	
	public float SPEED = 1;

	/// <summary>
	/// Setting this true makes the next Update start a move toward target.
	/// </summary>
	public bool signalStartMove = false;

	protected bool m_isMoving = false;
	protected Vector2 m_movingSpeed;
	private float m_moveTotalTime;
	private float m_moveTime;

	public Action moveEndCallback;
	
	protected RoleController bdp;

	public int routingIndex;

	protected void Start()
	{
		bdp = GetComponent<RoleController>();
	}

	protected void Update()
	{
		if (signalStartMove)
		{
			StartMove();
		}
		if (m_isMoving) {
			// Moves at constant velocity for the precomputed time, then snaps to the waypoint,
			// removing the last frame's overshoot. It then either heads for the next waypoint or
			// stops and fires moveEndCallback once, clearing it afterwards.
			bdp.pos += m_movingSpeed * Time.deltaTime;
			m_moveTime += Time.deltaTime;
			if (m_moveTime > m_moveTotalTime)
			{
				bdp.pos = directTarget;
				
				// go to the next grid
				if (routingIndex + 1 < routing.Count)
				{
					routingIndex ++;
					directTarget = new Vector2(routing[routingIndex].x, routing[routingIndex].y);
					_StartDirectMove();
				}
				else
				{
					m_isMoving = false;
					// routing finished
					if (moveEndCallback != null)
					{
						SingletonClass<RoleLog>.Singleton.AddLog(bdp.gameObject.name, "routing finished");
						moveEndCallback();
						moveEndCallback = null;
					}
				}
			}
		}
	}
	
	
	private void StartMove()
	{
		if (isRouting)
		{
			// Casting truncates toward zero, so a position of (2.7, -1.5) routes from (2, -1).
			Position source = new Position((int) bdp.pos.x, (int) bdp.pos.y);
			Position dest = new Position((int)target.x, (int)target.y);
			
			MapRouting mr = new MapRouting();
			List<Position> Path= mr.Routing(MapGlobal.MainMap, GetRouting(), source, dest);
			
			SingletonClass<RoleLog>.Singleton.AddLog(bdp.gameObject.name, string.Format("role routing({0},{1}),({2},{3}) count = {4}", source.x, source.y, dest.x, dest.y, Path.Count));
			
			this.routing = new List<Position>();
			
			for (int i = 0; i < Path.Count; i ++)
			{
				// Route cells are indexed from the map corner; subtracting the map centre turns
				// them into the centred coordinates pos uses.
				this.routing.Add(new Position(Path[i].x - MapGlobal.MainMap.centerX, Path[i].y - MapGlobal.MainMap.centerY));
			}
			// An empty route counts as arrival: the callback runs at once and no movement starts.
			if (this.routing.Count == 0)
			{
				// routing finished
				if (moveEndCallback != null)
				{
					SingletonClass<RoleLog>.Singleton.AddLog(bdp.gameObject.name, "routing finished");
					moveEndCallback();
					moveEndCallback = null;
				}
				signalStartMove = false;
				return;
			}
			
			this.directTarget = new Vector2(this.routing[0].x, this.routing[0].y);
			
			this.routingIndex = 0;
			
			_StartDirectMove();
		}
		else
		{
			directTarget = target;
			_StartDirectMove();
		}
		
	}
	
	protected void _StartDirectMove()
	{
		signalStartMove = false;
		m_isMoving = true;
		m_moveTime = 0;
		
		// Example: from (0,0) to (3,4) at SPEED 1 the velocity is (0.6, 0.8) and the segment takes
		// 5 seconds. A zero-length segment gets zero velocity and ends on the next frame.
		Vector2 dir = directTarget - bdp.pos;
		m_movingSpeed = dir.normalized * SPEED;
		m_moveTotalTime = dir.magnitude / SPEED;

		bdp.LookAt (dir);
	}
	
	
	public bool IsMoving()
	{
		return m_isMoving;
	}
	
	public void StopFast()
	{
		// Halts on the spot, dropping the route and the callback without calling it.
		routing.Clear ();
		m_isMoving = false;
		signalStartMove = false;
		isRouting = false;
		moveEndCallback = null;
		SingletonClass<RoleLog>.Singleton.AddLog(bdp.gameObject.name, "role stop fast");
	}
	
	public void Stop()
	{
		// Drops the waypoints after the current one, so the role finishes its present segment,
		// then ends and calls moveEndCallback.
		for (int i = routing.Count - 1; i > routingIndex; i --)
		{
			routing.RemoveAt(i);
		}
	}
	
	/// <summary>
	/// Gets the routing of the role. default using the map progress
	/// </summary>
	/// <returns>The routing of the role.</returns>
	protected virtual bool[,] GetRouting()
	{
		return MapGlobal.MainMap.routing;
	}
}
