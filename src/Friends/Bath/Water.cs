/*
 * Simulates and draws a 2D water surface as a row of vertical spring points that react to touches,
 * rigidbodies in the trigger and buoyant bodies, and bends the water meshes to follow those
 * points. Start copies the mesh vertices, takes the water level from the first vertex and spreads
 * control points across the meshes' x span, with one extra point beyond each end. While a renderer
 * is visible, FixedUpdate moves the point heights and Update reshapes the top vertices along
 * Catmull-Rom curves through the points. Touches, trigger contacts and buoyancy all push the
 * surface through AddImpact, which adds velocity to the points within a width and may spawn pooled
 * splashes, audio and character reactions. Buoyant bodies are clipped against a five-point water
 * polygon whose top middle point follows the surface, and the clipped area and centroid drive
 * lift, drag and torque; GenerateMeshes and RegenerateMeshes build the strip meshes and fit the
 * box collider in the editor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SagoAudio;
using SagoTouch;
using Touch = SagoTouch.Touch;

namespace Friends.Bath
{
	/// <summary>
	/// Based ACTUALLY loosely inspired by Wave script: http://devmag.org.za/2012/07/12/50-lines-of-code-for-2d-water-effect/
	/// </summary>
	public class Water : MonoBehaviour, ISingleTouchObserver, IUnboundSingleTouchObserver
	{
		/// <summary>
		/// Local-space ends of the sloped floor line; PointAt lerps between them, and OnValidate
		/// keeps FloorStart.x no greater than FloorEnd.x.
		/// </summary>
		[SerializeField][Header("Mesh Generation")] protected Vector2 m_FloorStart;
		[SerializeField] protected Vector2 m_FloorEnd;
		/// <summary>
		/// Mesh columns per unit of floor x in GenerateMeshes; the physics uses this times
		/// m_WaterResolutionScale as control points per unit.
		/// </summary>
		[SerializeField] protected int m_Resolution;
		/// <summary>
		/// Normalized part of the floor line that the mesh covers; OnValidate keeps 0 &lt;= x &lt;=
		/// y &lt;= 1.
		/// </summary>
		[SerializeField] protected Vector2 m_Range;
		/// <summary>
		/// Height above the floor point at the range centre where the flat water top sits; columns
		/// whose raised floor is above it get no vertices.
		/// </summary>
		[SerializeField] protected float m_DepthAtCenter;
		/// <summary>
		/// Lifts the mesh bottom above the floor line, and is also taken off each control point's
		/// depth in Start.
		/// </summary>
		[SerializeField] protected float m_FloorOffsetY;
		[Range(0f, 0.5f)]
		[SerializeField] protected float m_CollisionIntervalMin;
		[SerializeField] protected GameObject[] m_SplashPrefabs;
		/// <summary>
		/// How far above WaterLevel a point must be, when its velocity turns from up to down, to
		/// request a splash.
		/// </summary>
		[SerializeField] protected float m_MinWaveSplashHeight;
		/// <summary>
		/// Priority handed to TouchDispatcher.Instance when this component is enabled.
		/// </summary>
		[SerializeField] protected int m_TouchPriority;
		[Range(0f, 1f)]
		[SerializeField][Header("Drawing/Interpolation")] protected float m_WaterResolutionScale;
		[Range(-2f, 0)]
		[SerializeField] protected float m_RotationalForceScale;
		/// <summary>
		/// When set, AudioSet is read from this water instead of from this object's children.
		/// </summary>
		[SerializeField] protected Water m_RelatedWater;
		[SerializeField] protected DebugSettings m_DebugOptions;

		[Header("Impact Waves")]
		[SerializeField][Range(0f, 5f)] protected float m_ImpactStrength = 0.125f;
		/// <summary>
		/// Fraction of point velocity lost per second in UpdatePhysics.
		/// </summary>
		[SerializeField][Range(0f, 1f)] protected float m_Damping = 0.5f;
		/// <summary>
		/// Spring strength that pushes points below WaterLevel back up, per unit of depth below.
		/// </summary>
		[SerializeField][Range(0f, 100f)] protected float m_BounceUp = 5f;
		/// <summary>
		/// Spring strength that pulls points above WaterLevel back down, on top of scaled gravity.
		/// </summary>
		[SerializeField][Range(0f, 100f)] protected float m_BounceDown = 1f;
		[SerializeField][Range(0f, 1f)] protected float m_GravityScale = 0.375f;
		/// <summary>
		/// Coupling strength between each point and the points two indices away on either side.
		/// </summary>
		[SerializeField][Range(0f, 100f)] protected float m_SurfaceBounce = 25f;
		/// <summary>
		/// Largest vertical speed ClampVelocity allows a point to have.
		/// </summary>
		[SerializeField][Range(0f, 10f)] protected float m_VerticalVelocityMax = 1f;
		[Range(0f, 1f)]
		[SerializeField] protected float m_CollisionDamping = 0.05f;
		/// <summary>
		/// Smallest absolute impact force that makes AddImpact request splashes.
		/// </summary>
		[SerializeField] protected float m_CollisionSplashMinV = 0.125f;

		[Range(0f, 1f)]
		[Header("Testing")]
		[SerializeField][ContextMenuItem("Add Impact Here", "MenuAddImpact")] protected float m_TestNormalizedCenter = 0.5f;
		[SerializeField][Range(0f, 5f)] protected float m_TestImpactWidth = 0.5f;

		[NonSerialized] protected AudioSet m_AudioSet;
		[NonSerialized] private BoxCollider2D m_Collider;
		[NonSerialized] private List<Mesh> m_Meshes;
		[NonSerialized] private MeshRenderer[] m_Renderers;
		[NonSerialized] private Transform m_Transform;
		/// <summary>
		/// One vertex array per mesh, in Meshes order; UpdateMeshes edits these in place and hands
		/// them back to the meshes each frame.
		/// </summary>
		[NonSerialized] private List<Vector3[]> m_Vertices;
		/// <summary>
		/// Per point, the distance from WaterLevel down to the raised floor; it bounds how far the
		/// point may move.
		/// </summary>
		[NonSerialized] private float[] m_WaterPointDepths;
		/// <summary>
		/// Local-space control points; x is fixed in Start and only y changes afterwards.
		/// </summary>
		[NonSerialized] private Vector2[] m_WaterPointPositions;
		[NonSerialized] private float[] m_WaterPointVelocities;

		public Vector2 FloorStart { get { return m_FloorStart; } }

		public Vector2 FloorEnd { get { return m_FloorEnd; } }

		public float Resolution { get { return m_Resolution; } }

		public Vector2 Range { get { return m_Range; } set { m_Range = value; } }

		public float DepthAtCenter { get { return m_DepthAtCenter; } set { m_DepthAtCenter = value; } }

		public float FloorOffsetY { get { return m_FloorOffsetY; } set { m_FloorOffsetY = value; } }

		public float ImpactStrength { get { return m_ImpactStrength; } protected set { m_ImpactStrength = value; } }

		public float Damping { get { return m_Damping; } protected set { m_Damping = value; } }

		public float BounceUp { get { return m_BounceUp; } protected set { m_BounceUp = value; } }

		public float BounceDown { get { return m_BounceDown; } protected set { m_BounceDown = value; } }

		public float GravityScale { get { return m_GravityScale; } protected set { m_GravityScale = value; } }

		/// <summary>
		/// True as soon as any child MeshRenderer, inactive ones included, reports visible; physics
		/// and mesh updates stop while this is false.
		/// </summary>
		public bool IsVisible
		{
			get
			{
				foreach (Renderer renderer in Renderers)
				{
					if (renderer.isVisible)
					{
						return true;
					}
				}
				return false;
			}
		}

		public float RotationalForceScale { get { return m_RotationalForceScale; } }

		public float SurfaceBounce { get { return m_SurfaceBounce; } protected set { m_SurfaceBounce = value; } }

		public float VerticalVelocityMax { get { return m_VerticalVelocityMax; } protected set { m_VerticalVelocityMax = value; } }

		public float CollisionIntervalMin { get { return m_CollisionIntervalMin; } protected set { m_CollisionIntervalMin = value; } }

		public float CollisionDamping { get { return m_CollisionDamping; } protected set { m_CollisionDamping = value; } }

		public float CollisionSplashMinV { get { return m_CollisionSplashMinV; } protected set { m_CollisionSplashMinV = value; } }

		public GameObject[] SplashPrefabs { get { return m_SplashPrefabs; } protected set { m_SplashPrefabs = value; } }

		public float WaterResolutionScale { get { return m_WaterResolutionScale; } protected set { m_WaterResolutionScale = value; } }

		public float TestNormalizedCenter { get { return m_TestNormalizedCenter; } protected set { m_TestNormalizedCenter = value; } }

		public float TestImpactWidth { get { return m_TestImpactWidth; } protected set { m_TestImpactWidth = value; } }

		public Water.DebugSettings DebugOptions { get { return m_DebugOptions; } protected set { m_DebugOptions = value; } }

		/// <summary>
		/// Number of vertices on the water top per unit distance (x).  It is not neccessarily the same as Resolution, since this
		/// acutally determiens how many control points there are in the water physics.  This is used to allow the drawn mesh to have
		/// more verticies than the control points, which generates better quality mesh, but does not neccessarily improve the sim of the water.
		/// </summary>
		public float WaterResolution { get { return Resolution * WaterResolutionScale; } }

		/// <summary>
		/// Uses the existing BoxCollider2D, or adds one as a trigger so bodies pass into the water
		/// and raise OnTriggerStay2D.
		/// </summary>
		public BoxCollider2D Collider
		{
			get
			{
				if (!m_Collider)
				{
					m_Collider = GetComponent<BoxCollider2D>();
					if (!m_Collider)
					{
						m_Collider = gameObject.AddComponent<BoxCollider2D>();
						m_Collider.isTrigger = true;
					}
				}
				return m_Collider;
			}
		}

		/// <summary>
		/// Reading MeshFilter.mesh gives each filter its own mesh instance, so the per-frame edits
		/// do not change shared mesh assets. Start and UpdateMeshes assume this list runs left to
		/// right.
		/// </summary>
		public List<Mesh> Meshes
		{
			get
			{
				if (m_Meshes == null)
				{
					MeshFilter[] filters = GetComponentsInChildren<MeshFilter>();
					m_Meshes = new List<Mesh>(filters.Length);
					foreach (MeshFilter f in filters)
					{
						m_Meshes.Add(f.mesh);
					}
				}
				return m_Meshes;
			}
			protected set { m_Meshes = value; }
		}

		public float MinWaveSplashHeight { get { return m_MinWaveSplashHeight; } }

		/// <summary>
		/// Local y of the resting surface, taken from the first vertex of the first mesh in Start.
		/// </summary>
		public float WaterLevel { get; set; }

		public Water RelatedWater { get { return m_RelatedWater; } }

		public int TouchPriority { get { return m_TouchPriority; } }

		public Transform Transform
		{
			get
			{
				if (!m_Transform)
				{
					m_Transform = GetComponent<Transform>();
				}
				return m_Transform;
			}
		}

		/// <summary>
		/// Local x from the first vertex of the first mesh to the last vertex of the last mesh;
		/// impacts are clamped to it.
		/// </summary>
		private Vector2 MeshRangeX { get; set; }

		private float LastCollisionTime { get; set; }

		/// <summary>
		/// Running total that throttles Splash; see Splash.
		/// </summary>
		private int SplashAccumulator { get; set; }

		protected float LastSplashAudioTime { get; set; }

		protected GameObjectPool SplashPool { get; set; }

		public MeshRenderer[] Renderers
		{
			get
			{
				if (m_Renderers == null)
				{
					m_Renderers = GetComponentsInChildren<MeshRenderer>(true);
				}
				return m_Renderers;
			}
		}

		/// <summary>
		/// Defers entirely to RelatedWater when one is set; otherwise the child lookup result is
		/// cached after the first non-null find.
		/// </summary>
		public AudioSet AudioSet
		{
			get
			{
				if (RelatedWater)
				{
					return RelatedWater.AudioSet;
				}
				m_AudioSet = m_AudioSet ?? GetComponentInChildren<AudioSet>();
				return m_AudioSet;
			}
		}

		#region Touch Handling

		public virtual bool OnTouchBegan(Touch touch) { return false; }

		public virtual void OnTouchMoved(Touch touch) { }

		public virtual void OnTouchEnded(Touch touch) { }

		public virtual void OnTouchCancelled(Touch touch) { }

		public virtual bool OnUnboundTouchBegan(Touch touch) { return false; }

		/// <summary>
		/// Turns a drag across the water into an impact whose velocity is the world distance moved
		/// since the last touch frame divided by the frame time, over a fixed 0.5 width. It always
		/// returns false.
		/// </summary>
		public virtual bool OnUnboundTouchMoved(Touch touch)
		{
			Vector3 worldPosition = CameraUtils.ScreenToWorldPoint(touch.Position, Transform);
			if (Collider.OverlapPoint(worldPosition))
			{
				Vector3 previousPosition = CameraUtils.ScreenToWorldPoint(touch.PreviousPosition, Transform);
				Vector2 velocity = (worldPosition - previousPosition) / Time.deltaTime;
				AddImpact(worldPosition, 0.5f, velocity);
				ReactToSplash(worldPosition);
			}
			return false;
		}

		/// <summary>
		/// A tap inside the collider hits the surface with a fixed downward (0, -5) velocity and
		/// calls SplashImmediate directly, so the Splash throttle does not apply.
		/// </summary>
		public virtual bool OnUnboundTouchEnded(Touch touch)
		{
			if (touch.IsTap)
			{
				Vector3 worldPosition = CameraUtils.ScreenToWorldPoint(touch.Position, Transform);
				if (Collider.OverlapPoint(worldPosition))
				{
					Vector2 velocity = new Vector2(0f, -5f);
					AddImpact(worldPosition, 0.5f, velocity);
					SplashImmediate(worldPosition, velocity);
					ReactToSplash(worldPosition);
				}
			}
			return false;
		}

		public virtual bool OnUnboundTouchCancelled(Touch touch) { return false; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Treats strength as a purely vertical velocity, so positive values raise the points and
		/// negative values push them down.
		/// </summary>
		public void AddImpact(Vector2 worldPosition, float width, float strength)
		{
			AddImpact(worldPosition, width, new Vector2(0f, strength));
		}

		/// <summary>
		/// Adds the same velocity change to every control point whose local x falls in the impact
		/// width. Only velocity.y counts: with ImpactStrength 0.125, a (3, -5) velocity gives force
		/// -0.625, and each hit point's velocity moves by that and is clamped to
		/// VerticalVelocityMax. Start must have run, since point spacing is read from the first two
		/// points.
		/// </summary>
		public void AddImpact(Vector2 worldPosition, float width, Vector2 velocity)
		{
			float inverseX = Transform.InverseTransformPoint(worldPosition).x;

			float force = ImpactStrength * Vector2.Dot(velocity, Vector2.up);

			float xSpacing = m_WaterPointPositions[1].x - m_WaterPointPositions[0].x;
			// A width smaller than the point spacing could miss every point; with spacing 2, a
			// width of 0 becomes 2.001, so the point nearest the centre is hit.
			width = Mathf.Max(width, xSpacing + 0.001f);	// Don't allow width to be less than 1 control partial, hackish because it doesn't account for the first segment being one partial width longer
			float minX = Mathf.Max(MeshRangeX[0], inverseX - 0.5f * width);		// Clamp to range of ALL the meshes
			float maxX = Mathf.Min(MeshRangeX[1], inverseX + 0.5f * width);
			for(int i = 0; i < m_WaterPointPositions.Length; i++)
			{
				float x = m_WaterPointPositions[i].x;
				if(x < minX || x > maxX)
				{
					continue;
				}
				float y = m_WaterPointPositions[i].y;
				float velY = m_WaterPointVelocities[i];
				velY += force;
				velY = ClampVelocity(velY);
				m_WaterPointVelocities[i] = velY;

				if (DebugOptions.ShowImpacts)
				{
					Vector3 worldStart = Transform.TransformPoint(new Vector3(x, 0f, 0f));
					worldStart.y = worldPosition.y;
					Debug.DrawRay(worldStart, velY * Vector3.up, Color.red, 1f);
				}

				// Each point hit by a strong enough impact requests a splash, but Splash's
				// accumulator lets only some of them through.
				if(Mathf.Abs(force) >= CollisionSplashMinV)
				{
					Splash(x, y, velocity);
				}
			}
		}

		#endregion

		#region Editor

		/// <summary>
		/// Editor defaults for the simulation and mesh settings; the floor ends, splash prefabs,
		/// touch priority and related water keep their values.
		/// </summary>
		public virtual void Reset()
		{
			m_Resolution = 2;
			m_Range = new Vector2(0f, 1f);
			m_DepthAtCenter = 0.5f;
			m_FloorOffsetY = 0f;
			m_ImpactStrength = 0.125f;
			m_Damping = 0.5f;
			m_BounceUp = 5f;
			m_BounceDown = 1f;
			m_GravityScale = 0.375f;
			m_SurfaceBounce = 25f;
			m_VerticalVelocityMax = 1f;
			m_CollisionIntervalMin = 0f;
			m_CollisionDamping = 0.05f;
			m_MinWaveSplashHeight = 0.1f;
			m_WaterResolutionScale = 0.25f;
			m_TestNormalizedCenter = 0.5f;
			m_TestImpactWidth = 0.5f;
		}

		/// <summary>
		/// Keeps Range ordered inside 0..1 and keeps the floor ends ordered by x, which
		/// GenerateMeshes and the depth maths in Start rely on.
		/// </summary>
		protected virtual void OnValidate()
		{
			m_Range.x = Mathf.Clamp(m_Range.x, 0f, 1f);
			m_Range.y = Mathf.Clamp(m_Range.y, m_Range.x, 1f);
			if(m_FloorStart.x > m_FloorEnd.x)
			{
				float x = m_FloorStart.x;
				m_FloorStart.x = m_FloorEnd.x;
				m_FloorEnd.x = x;
			}
		}

		/// <summary>
		/// Draws vertical lines at both range ends and at the centre, from the floor point up to
		/// the flat water height, so the depth can be tuned in the scene view. An end line turns
		/// red when its floor point is lower than the flat height minus FloorOffsetY.
		/// </summary>
		protected virtual void OnDrawGizmosSelected()
		{
			Color inColor = new Color(0f, 0.25f, 1f, 0.75f);
			Color outColor = Color.red;

			Transform transform = GetComponent<Transform>();
			Vector3 worldStart = transform.TransformPoint(PointAt(Range[0]));
			Vector3 worldEnd = transform.TransformPoint(PointAt(Range[1]));

			float rangeCenter = ((Range[0] + Range[1]) * 0.5f);
			Vector3 center = transform.TransformPoint(PointAt(rangeCenter));
			float centerDepth = center.y + DepthAtCenter;
			// Left
			Gizmos.color = (worldStart.y >= (centerDepth - FloorOffsetY)) ? inColor : outColor;
			Gizmos.DrawLine(worldStart, new Vector3(worldStart.x, centerDepth, worldStart.z));
			// Right
			Gizmos.color = (worldEnd.y >= (centerDepth - FloorOffsetY)) ? inColor : outColor;
			Gizmos.DrawLine(worldEnd, new Vector3(worldEnd.x, centerDepth, worldEnd.z));
			// Center
			Gizmos.color = inColor;
			Gizmos.DrawLine(center, center + new Vector3(0f, DepthAtCenter, 0f));
		}

		#endregion

		#region MonoBehaviour

		/// <summary>
		/// Registration with the dispatcher is what delivers the touch callbacks; OnDisable removes
		/// it again.
		/// </summary>
		protected virtual void OnEnable()
		{
			if (TouchDispatcher.Instance)
			{
				TouchDispatcher.Instance.Add(this, TouchPriority);
			}
		}

		protected virtual void OnDisable()
		{
			if (TouchDispatcher.Instance)
			{
				TouchDispatcher.Instance.Remove(this);
			}
		}

		/// <summary>
		/// Lays out the control points over the meshes. With MeshRangeX 0..4 and WaterResolution
		/// 0.5, waterPoints is 2 + 2 + 1 = 5 and the increment is 4 / (5 - 3) = 2, which puts
		/// points at x = -2, 0, 2, 4, 6: one outside each end of the mesh, as the spline in
		/// UpdateMeshes needs. The layout needs a positive mesh width and resolution so that the
		/// increment divisor is at least 1.
		/// </summary>
		protected virtual void Start()
		{
			if (Meshes.Count > 0)
			{
				m_Vertices = new List<Vector3[]>();
				foreach (Mesh m in Meshes)
				{
					m_Vertices.Add(m.vertices);
				}
				// GenerateMeshes adds a column's top vertex before its bottom vertex, so vertex 0
				// lies on the water surface.
				WaterLevel = m_Vertices[0][0].y;
				
				Vector3[] lastV = m_Vertices[m_Vertices.Count - 1];
				MeshRangeX = new Vector2(m_Vertices[0][0].x, lastV[lastV.Length - 1].x);

				int waterPoints = 2 + Mathf.CeilToInt((MeshRangeX[1] - MeshRangeX[0]) * WaterResolution) + 1;
				
				float floorWidth = FloorEnd.x - FloorStart.x;
				m_WaterPointPositions = new Vector2[waterPoints];
				m_WaterPointVelocities = new float[waterPoints];
				m_WaterPointDepths = new float[waterPoints];
				float increment = (MeshRangeX[1] - MeshRangeX[0]) / (waterPoints - 3);
				float x = MeshRangeX[0] - increment;
				for (int i = 0; i < waterPoints; i++)
				{
					m_WaterPointPositions[i] = new Vector2(x, WaterLevel);
					m_WaterPointVelocities[i] = 0f;
					// Depth is the level minus the raised floor height at this x, where the x is
					// normalized over the full floor and clamped to 0..1 so points past the ends
					// use the end heights.
					m_WaterPointDepths[i] = WaterLevel - FloorOffsetY - PointAt(Mathf.Clamp01((x - FloorStart.x) / floorWidth)).y;
					x += increment;
				}

				if (SplashPool == null && SplashPrefabs != null && SplashPrefabs.Length > 0)
				{
					// Up to 50 splash objects are pooled under the BathSceneController found in
					// the parents; one is needed there.
					SplashPool = GameObjectPool.Create(SplashPrefabs, 50, GetComponentInParent<BathSceneController>().Transform);
				}

				// Water polygon for buoyancy clipping, in world space from the collider bounds
				// taken once here: bottom-right, top-right, top-middle, top-left, bottom-left,
				// which runs counterclockwise. UpdateBuoyancy moves index 2 onto the live surface.
				const int buoyancyPointCount = 5;	// Can have two buoyancy points at the same position if need 5 for a 4 sided shape
				WaterBuoyancyPoints = new Vector2[buoyancyPointCount];
				Bounds b = Collider.bounds;
				WaterBuoyancyPoints[4] = new Vector2(b.min.x, b.min.y);
				WaterBuoyancyPoints[3] = new Vector2(b.min.x, b.max.y);
				WaterBuoyancyPoints[2] = new Vector2(b.center.x, b.max.y);
				WaterBuoyancyPoints[1] = new Vector2(b.max.x, b.max.y);
				WaterBuoyancyPoints[0] = new Vector2(b.max.x, b.min.y);
			}
			else
			{
				// With no meshes there is nothing to simulate or draw, so Update and FixedUpdate
				// are turned off.
				enabled = false;
			}
		}

		/// <summary>
		/// Bodies that implement IBuoyant float through UpdateBuoyancy; other bodies are slowed and
		/// make waves from their motion.
		/// </summary>
		protected virtual void OnTriggerStay2D(Collider2D col)
		{
			Rigidbody2D rigidbody = col.attachedRigidbody;
			if (rigidbody == null)
			{
				return;
			}

			IBuoyant buoyant = col.GetComponent(typeof(IBuoyant)) as IBuoyant;
			if (buoyant != null)
			{
				UpdateBuoyancy(buoyant);
			}
			else
			{
				// The force times fixedDeltaTime over mass equals -CollisionDamping times
				// velocity, so with 0.05 the body loses 5% of its velocity each physics step.
				Vector2 bounce = rigidbody.mass * rigidbody.velocity * -CollisionDamping / Time.fixedDeltaTime;
				rigidbody.AddForce(bounce);

				if (Time.time - LastCollisionTime < CollisionIntervalMin)
				{
					return;
				}

				// Add splashes
				if (Mathf.Abs(rigidbody.angularVelocity) > 180f)
				{
					float force = rigidbody.angularVelocity * Mathf.Deg2Rad * col.bounds.extents.x;

					Vector2 offset = new Vector2(col.bounds.extents.x, 0f);
					AddImpact(rigidbody.position + offset, 0f, force);
					Debug.DrawRay(rigidbody.position + offset, force * Vector3.up, Color.white);

					AddImpact(rigidbody.position - offset, 0f, -force);
					Debug.DrawRay(rigidbody.position - offset, -force * Vector3.up, Color.yellow);
				}
				else if (rigidbody.velocity.magnitude > 0.5f)
				{
					// Moving bodies hit with velocity scaled by mass across their full collider
					// width, and restart the interval gate.
					Vector2 velocity = rigidbody.velocity * rigidbody.mass;
					AddImpact(rigidbody.position, col.bounds.size.x, velocity);
					LastCollisionTime = Time.fixedTime;
				}
			}
		}

		protected virtual void FixedUpdate()
		{
			if(IsVisible)
			{
				UpdatePhysics();
			}
		}

		protected virtual void Update()
		{
			if(IsVisible)
			{
				UpdateMeshes();
			}
			// Traces the buoyancy water polygon; it needs Start to have built WaterBuoyancyPoints.
			if (DebugOptions.ShowBuoyancyPoints)
			{
				for (int i = 0; i < WaterBuoyancyPoints.Length; i++)
				{
					int next = (i == WaterBuoyancyPoints.Length - 1) ? 0 : i + 1;
					Debug.DrawLine(WaterBuoyancyPoints[i], WaterBuoyancyPoints[next], Color.blue);
				}
			}
		}

		#endregion

		#region Private

		/// <summary>
		/// Five world-space corners of the water polygon used for buoyancy clipping; built in
		/// Start.
		/// </summary>
		private Vector2[] WaterBuoyancyPoints { get; set; }

		// Update vertical coordinates of mesh vertices
		private void UpdateMeshes()
		{
			// int must start at 1 due to the left-most segment having its radius scaled by 2!
			int index = 1;
			// The spline between points index and index+1 needs the points on either side of them
			// as well, so there must be at least four points.
			CubicPoly currentPoly = CubicPoly.CatmullRom(m_WaterPointPositions[index - 1], m_WaterPointPositions[index], m_WaterPointPositions[index + 1], m_WaterPointPositions[index + 2]);
			for(int m = 0; m < Meshes.Count; m++)
			{
				Mesh mesh = Meshes[m];
				Vector3[] verts = m_Vertices[m];
				// Every set of 4 is written out logically, but here only every other vertex is set
				// .  .  .  .
				// \ /
				// . (-) .
				// / \   \
				// .  .  .  .
				for (int i = 0; i < verts.Length; i += 2)
				{
					// Only the even vertices, which are the column tops, are moved; odd ones are
					// floor vertices. The index only moves forward and carries over from one mesh
					// to the next, which is why the meshes must be in left-to-right order.
					float x = verts[i].x;

					// Change cubic polynomial to match region as we progress along the mesh in horizontal direction
					if (index < m_WaterPointPositions.Length - 3 && x > m_WaterPointPositions[index + 1].x)
					{
						while(index < m_WaterPointPositions.Length - 3 && x > m_WaterPointPositions[index + 1].x)
						{
							index++;
						}
						currentPoly = CubicPoly.CatmullRom(m_WaterPointPositions[index - 1], m_WaterPointPositions[index], m_WaterPointPositions[index + 1], m_WaterPointPositions[index + 2]);
					}

					// Because the control points are evenly spaced in x, the Catmull-Rom curve's x
					// is linear in t, so the curve's y at this t is the height at this vertex's x;
					// InverseLerp also clamps t to 0..1 beyond the end points.
					float t = Mathf.InverseLerp(m_WaterPointPositions[index].x, m_WaterPointPositions[index + 1].x, x);
					verts[i].y = currentPoly.Evaluate(t).y;
				}

				// Save off triangle indices
				int[] tris = mesh.triangles;

				// Clear mesh (including triangls
				mesh.Clear();

				// Save off vertex updates and reset tris
				mesh.vertices = verts;
				// Triangles are set after the vertices so that their indices fall inside the new
				// vertex count.
				mesh.triangles = tris;
				// Fresh bounds keep culling, and so IsVisible, in step with the raised surface.
				mesh.RecalculateBounds();
			}
		}

		/// <summary>
		/// Two passes: the first works out every new velocity from the current heights, and the
		/// second moves the points. Neighbours therefore read the heights from before this step.
		/// The first and last points are never moved and stay at WaterLevel.
		/// </summary>
		private void UpdatePhysics()
		{
			// The front left and right were supposed to be fixed, so going from 1 to .Length - 2 implies that they are
			for (int i = 1; i < m_WaterPointPositions.Length - 1; i++)
			{
				float x = m_WaterPointPositions[i].x;
				float y = m_WaterPointPositions[i].y;
				float velY = m_WaterPointVelocities[i];
				
				// Take damping (loss of velocity) in account
				// Don't multiple by dt, it acutally makes the damping framerate dependant if so
				float newVelY = velY * (1f - Damping * Time.fixedDeltaTime);

				if (y < WaterLevel)
				{
					// Bounce upwards based on how far below the water level
					float bounceFactor = (WaterLevel - y) * BounceUp * Time.fixedDeltaTime;
					newVelY += bounceFactor;
				}
				else
				{
					// The changes here compare to the referenced code are:, accell = Physics2D.gravity.y (would be default)
					// also total velocity gets a bit more the further away we are from the surface versus instantly being set to the velocity told to us
					newVelY += UnityEngine.Physics2D.gravity.y * GravityScale * Time.fixedDeltaTime;
					float floaterForce = BounceDown * (WaterLevel - y) * Time.fixedDeltaTime;
					newVelY += floaterForce;
				}

				// General bounce behavior
				if(i >= 2)
				{
					// The points in front and behind influence each other.  By inverting the sign, this bounces back the impact created when a head hits a surface?
					newVelY += SurfaceBounce * (m_WaterPointPositions[i - 2].y - y) * Time.fixedDeltaTime;
				}
				if(i < m_WaterPointPositions.Length - 2)
				{
					newVelY += SurfaceBounce * (m_WaterPointPositions[i + 2].y - y) * Time.fixedDeltaTime;
				}

				// Don't let water points go too fast, looks ridiculous
				newVelY = ClampVelocity(newVelY);

				// With enough velocity, if a point goes back under the surface, create a splash
				if (newVelY < 0f && velY > 0f)
				{
					if (y - WaterLevel > MinWaveSplashHeight)
					{
						Splash(x, y);
					}
				}

				// Save off modifications to position and velocity
				m_WaterPointVelocities[i] = newVelY;
			}

			// Integrates the heights and clamps them between half the depth below the level and
			// one full depth above it; depth 0.4 allows level - 0.2 up to level + 0.4. Velocity
			// pointing further past a bound is zeroed, so the point can still move back.
			for (int i = 1; i < m_WaterPointPositions.Length - 1; i++)
			{
				float x = m_WaterPointPositions[i].x;
				float y = m_WaterPointPositions[i].y;
				float velY = m_WaterPointVelocities[i];

				// Apply modifications based on current velocity and save off
				y += (velY * Time.fixedDeltaTime);

				// Clamp location and velocity to current height given control points.
				float lowerBound = WaterLevel - 0.5f * m_WaterPointDepths[i];
				float upperBound = WaterLevel + 1f * m_WaterPointDepths[i];
				if (y < lowerBound)
				{
					y = lowerBound;
					velY = Mathf.Max(velY, 0f);
				}
				else if (y > upperBound)
				{
					y = upperBound;
					velY = Mathf.Min(velY, 0f);
				}

				m_WaterPointPositions[i].y = y;
				m_WaterPointVelocities[i] = velY;

				if (DebugOptions.ShowWaterPoints)
				{
					DrawCross(Transform.TransformPoint(m_WaterPointPositions[i]), Color.yellow);
					// The gray cross marks the lower bound.
					DrawCross(Transform.TransformPoint(new Vector3(x, WaterLevel - 0.5f * m_WaterPointDepths[i], 0f)), Color.gray);
				}
			}
		}
		/// <summary>
		/// Wave crests splash straight up.
		/// </summary>
		private void Splash(float meshX, float meshY)
		{
			Splash(meshX, meshY, Vector2.up);
		}
		/// <summary>
		/// Each request adds a random 1 to 9 (the integer Range excludes its maximum), and a splash
		/// happens only once the total passes 25. That takes between 3 requests (9 + 9 + 9) and 26
		/// requests (all 1s); the total then starts again from 0.
		/// </summary>
		private void Splash(float meshX, float meshY, Vector2 velocity)
		{
			// Arbitrary number to ensure that the splashes don't occur too frequently
			SplashAccumulator += UnityEngine.Random.Range(1, 10);
			if (SplashAccumulator > 25)
			{
				SplashAccumulator = 0;
				Vector3 worldPosition = Transform.TransformPoint(new Vector3(meshX, meshY, 0f));
				SplashImmediate(worldPosition, velocity);
			}
		}

		/// <summary>
		/// Plays the splash sound at most once every 0.75 seconds, spawns a pooled splash at the
		/// position, gives it the velocity if it has a Rigidbody2D, and tells the sponge in
		/// BathSceneController.Current. The sponge is told even when no pool exists.
		/// </summary>
		private void SplashImmediate(Vector3 worldPosition, Vector2 velocity)
		{
			if(AudioSet != null)
			{
				if(Time.time > LastSplashAudioTime + 0.75f)
				{
					LastSplashAudioTime = Time.time;
					AudioSet.Play("Splash");
				}
			}

			GameObject obj = SplashPool != null ? SplashPool.Spawn(worldPosition) : null;
			Rigidbody2D r = obj ? obj.GetComponent<Rigidbody2D>() : null;
			if (r)
			{
				r.velocity = velocity;
			}
			BathSceneController.Current.Sponge.ReactToSplash(worldPosition);
		}

		/// <summary>
		/// Only the nearer of the guest and the host reacts, by squared distance; a tie goes to the
		/// host.
		/// </summary>
		private void ReactToSplash(Vector3 worldPosition)
		{
			if(((BathSceneController.Current.Guest.Transform.position) - worldPosition).sqrMagnitude
				< (BathSceneController.Current.Host.Transform.position - worldPosition).sqrMagnitude)
			{
				BathSceneController.Current.Guest.ReactToSplash();
			}
			else
			{
				BathSceneController.Current.Host.ReactToSplash();
			}
		}
		
		/// <summary>
		/// Play-mode test: hits the surface at TestNormalizedCenter of the mesh span, at local y 0,
		/// with strength -1 over TestImpactWidth.
		/// </summary>
		[ContextMenu("Add Impact")]
		private void MenuAddImpact()
		{
			if (Application.isPlaying)
			{
				float x = Mathf.Lerp(MeshRangeX[0], MeshRangeX[1], TestNormalizedCenter);
				AddImpact(Transform.TransformPoint(new Vector2(x, 0)), TestImpactWidth, -1f);
			}
			else
			{
				Debug.Log("You need to be playing to add impacts", this);
			}
		}

		/// <summary>
		/// Keeps the sign and caps the size: -3 with a maximum of 1 gives -1, and 0 stays 0.
		/// </summary>
		private float ClampVelocity(float v)
		{
			return Mathf.Sign(v) * Mathf.Min(Mathf.Abs(v), VerticalVelocityMax);
		}

		/// <summary>
		/// Vector2.Lerp clamps t to 0..1, so positions past the ends return the floor end points.
		/// </summary>
		protected virtual Vector2 PointAt(float t)
		{
			return Vector2.Lerp(FloorStart, FloorEnd, t);
		}

		/// <summary>
		/// Generates up to mutiple meshes so that they do not exceed maxVerts.  Rendering slows down extremenly significantly based on vert count.
		/// </summary>
		protected virtual Mesh[] GenerateMeshes(int maxVerts)
		{
			// Four vertices are the smallest number that holds one quad.
			maxVerts = Mathf.Max(maxVerts, 4);
			List<Vector3> verts = new List<Vector3>();
			List<int> tris = new List<int>();
			List<Mesh> meshes = new List<Mesh>();

			float rangeCenter = ((Range[0] + Range[1]) * 0.5f);
			Vector2 center = PointAt(rangeCenter);
			float centerDepth = center.y + DepthAtCenter;
			
			float floorWidth = FloorEnd.x - FloorStart.x;
			float rangeWidth = floorWidth * (Range[1] - Range[0]);
			// Columns are spread over the Range part of the floor: floor width 10, Range 0..1 and
			// Resolution 2 give count 20 and increment 0.05, so i runs 0..20 and makes 21 columns.
			int count = Mathf.CeilToInt(Resolution * rangeWidth);
			float increment = 1f / count;

			Vector2 min = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
			Vector2 max = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
			int lastCount = 0;
			for (int i = 0; i <= count; i++)
			{
				float t = Mathf.Lerp(Range[0], Range[1], Mathf.Clamp01(i * increment));
				Vector2 p = PointAt(t) + new Vector2(0f, FloorOffsetY);	// Raise the mesh above the base of the floor overlay

				// Where the floor rises above the flat water top, the column gets no vertices.
				if (p.y > centerDepth)
				{
					continue;
				}

				Vector2 head = new Vector2(p.x, centerDepth);
				verts.Add(head);
				verts.Add(p);
				ClampMinMax(head, ref min, ref max);
				ClampMinMax(p, ref min, ref max);

				// Each new column makes a quad with the last column kept, in the order previous
				// top, current top, current bottom, previous bottom, even when the columns in
				// between were skipped.
				if (verts.Count >= 4)
				{
					int a = verts.Count - 1;
					int _a = a - 3;
					int A = a - 1;
					int OA = a;
					int O_a = a - 2;
					tris.Add(_a);
					tris.Add(A);
					tris.Add(OA);
					tris.Add(OA);
					tris.Add(O_a);
					tris.Add(_a);
				}
				// When a mesh nears the cap it is closed, and the current column is put back as
				// the first column of the next mesh so the pieces share an edge. With 450 this
				// splits at 448 vertices, which is 224 columns.
				if (verts.Count >= maxVerts - 2)
				{
					string name = string.Format("{0}-{1:D4}-{2:D4}", this.name, lastCount, i);
					meshes.Add(MakeMesh(verts, tris, name));
					verts.Clear();
					tris.Clear();
					lastCount = i;

					verts.Add(head);
					verts.Add(p);
				}
			}
			// If only the repeated seam column remains, it has no triangles and no mesh is made
			// from it.
			if(tris.Count > 0)
			{
				string name = string.Format("{0}-{1:D4}-{2:D4}", this.name, lastCount, count + 1);
				meshes.Add(MakeMesh(verts, tris, name));
			}

			// Center the collider
			Collider.offset = (min + max) * 0.5f;
			Collider.size = max - min;

			return meshes.ToArray();
		}

		private void ClampMinMax(Vector2 point, ref Vector2 min, ref Vector2 max)
		{
			min.x = Mathf.Min(min.x, point.x);
			min.y = Mathf.Min(min.y, point.y);
			max.x = Mathf.Max(max.x, point.x);
			max.y = Mathf.Max(max.y, point.y);
		}

		/// <summary>
		/// Builds one mesh from the vertex and triangle lists, recalculating its bounds.
		/// </summary>
		public static Mesh MakeMesh(List<Vector3> vertices, List<int> triangles, string name)
		{
			Mesh m = new Mesh();
			m.name = name;
			m.vertices = vertices.ToArray();
			m.triangles = triangles.ToArray();
			m.Optimize();
			m.RecalculateBounds();
			return m;
		}

		[ContextMenu("Regenerate Meshes")]
		public void RegenerateMeshes()
		{
			// Uses a cap of 450 vertices per mesh.
			RegenerateMeshes(this, 450);
		}

		/// <summary>
		/// Replaces every child whose name starts with "Generated" with new meshes. The first mesh
		/// goes on the root MeshFilter, if there is one; each further mesh gets a new "Generated-"
		/// child that copies the root renderer's materials and settings, with shadow casting off.
		/// </summary>
		public static Mesh[] RegenerateMeshes(Water water, int maxVerts)
		{
			// Destroy old child meshes
			List<GameObject> toDest = new List<GameObject>();
			// Children are gathered first and destroyed afterwards, so the child list is not
			// changed while it is being walked.
			foreach (Transform t in water.Transform)
			{
				if (t.name.StartsWith("Generated"))
				{
					toDest.Add(t.gameObject);
				}
			}
			foreach (GameObject o in toDest)
			{
				DestroyImmediate(o);
			}

			// Generate
			Mesh[] meshes = water.GenerateMeshes(maxVerts);
			MeshFilter filter = water.GetComponent<MeshFilter>();
			if(filter)
			{
				filter.sharedMesh = null;
				if (meshes != null && meshes.Length > 0)
				{
					filter.sharedMesh = meshes[0];
				}
			}

			// Create child objects
			MeshRenderer parentRenderer = water.GetComponent<MeshRenderer>();
			for (int i = 1; i < meshes.Length; i++)
			{
				GameObject gObj = new GameObject(string.Format("{0}-{1}", "Generated", meshes[i].name));
				Transform t = gObj.GetComponent<Transform>();
				t.parent = water.Transform;
				t.localPosition = Vector3.zero;
				t.localRotation = Quaternion.identity;
				MeshFilter f = gObj.AddComponent<MeshFilter>();
				f.sharedMesh = meshes[i];
				if (parentRenderer)
				{
					MeshRenderer r = gObj.AddComponent<MeshRenderer>();
					r.sharedMaterials = parentRenderer.sharedMaterials;
					r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
					r.receiveShadows = parentRenderer.receiveShadows;
					r.useLightProbes = parentRenderer.useLightProbes;
				}
			}

			return meshes;
		}

		#endregion

		#region Buoyancy

		/// <summary>
		/// DisableAll turns every other flag off no matter what its own setting is.
		/// </summary>
		[Serializable]
		public class DebugSettings
		{
			[SerializeField] protected bool m_DisableAll;
			[SerializeField] protected bool m_ShowWaterPoints;
			[SerializeField] protected bool m_ShowBuoyancyForce;
			[SerializeField] protected bool m_ShowBuoyancyDrag;
			[SerializeField] protected bool m_ShowBuoyancyPoints;
			[SerializeField] protected bool m_ShowBuoyancyIntersection;
			[SerializeField] protected bool m_ShowImpacts;
			[SerializeField] protected bool m_ShowCurrents;

			public bool DisableAll { get { return m_DisableAll; } }

			public bool ShowWaterPoints { get { return !DisableAll && m_ShowWaterPoints; } }

			public bool ShowBuoyancyForce { get { return !DisableAll && m_ShowBuoyancyForce; } }

			public bool ShowBuoyancyDrag { get { return !DisableAll && m_ShowBuoyancyDrag; } }

			public bool ShowBuoyancyPoints { get { return !DisableAll && m_ShowBuoyancyPoints; } }

			public bool ShowBuoyancyIntersection { get { return !DisableAll && m_ShowBuoyancyIntersection; } }

			public bool ShowImpacts { get { return !DisableAll && m_ShowImpacts; } }

			public bool ShowCurrents { get { return !DisableAll && m_ShowCurrents; } }
		}

		/// <summary>
		/// Cubic in coefficient form, c0 + c1 t + c2 t² + c3 t³, set up so that t = 0 gives p0 with
		/// slope tangent0 and t = 1 gives p1 with slope tangent1.
		/// </summary>
		protected struct CubicPoly
		{
			public Vector2 c0, c1, c2, c3;

			// Reference: http://devmag.org.za/2012/07/29/how-to-choose-good-control-points-for-cubic-hermite-curves
			public CubicPoly(Vector2 p0, Vector2 p1, Vector2 tangent0, Vector2 tangent1)
			{
				c0 = p0;
				c1 = tangent0;
				c2 = (-3f * p0) + (3f * p1) - (2f * tangent0) - tangent1;
				c3 = (2f * p0) - (2f * p1) + tangent0 + tangent1;
			}

			public Vector2 Evaluate(float t)
			{
				float tS = t * t;
				float tC = tS * t;
				return c0 + c1 * t + c2 * tS + c3 * tC;
			}

			/// <summary>
			/// The curve runs from p1 to p2, and each tangent is half the chord between that
			/// point's two neighbours.
			/// </summary>
			public static CubicPoly CatmullRom(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
			{
				// if not tension
				return new CubicPoly(p1, p2, 0.5f * (p2 - p0), 0.5f * (p3 - p1));
			}
		}

		/// <summary>
		/// Converts a world x to local space, reads the interpolated surface there, and returns the
		/// result in world space.
		/// </summary>
		protected Vector2 GetWaterLevelAtWorldX(float worldX)
		{
			float relativeX = Transform.InverseTransformPoint(worldX, 0f, 0f).x;
			Vector2 relative = CurrentWaterLevel(relativeX);
			return Transform.TransformPoint(relative);
		}

		/// <summary>
		/// Interpolates linearly, not along the spline, between the first point at or past xPos and
		/// the point before it. Left of point 0 the clamp picks segment 0..1 with t = 0, which
		/// gives point 0; right of the last point it gives the last point.
		/// </summary>
		protected Vector2 CurrentWaterLevel(float xPos)
		{
			// Binary search would be faster, probably won't have that many points though
			int maxIndex = m_WaterPointPositions.Length - 1;
			for (int i = 0; i < m_WaterPointPositions.Length; i++)
			{
				float x = m_WaterPointPositions[i].x;
				if (x >= xPos)
				{
					maxIndex = i;
					break;
				}
			}
			maxIndex = Mathf.Clamp(maxIndex, 1, m_WaterPointPositions.Length - 1);
			int minIndex = maxIndex - 1;

			Vector2 min = m_WaterPointPositions[minIndex];
			Vector2 max = m_WaterPointPositions[maxIndex];
			float t = Mathf.InverseLerp(min.x, max.x, xPos);
			return Vector2.Lerp(min, max, t);
		}

		/// <summary>
		/// Moves the top of the water polygon to the surface height under the body, clips the
		/// body's shape against that polygon, and uses the submerged area and centroid for the
		/// forces. It also makes waves through AddImpact; lift, drag and torque are applied only
		/// while the body is not being dragged.
		/// </summary>
		protected virtual void UpdateBuoyancy(IBuoyant buoyant)
		{
			Vector2[] buoyantPoints = buoyant.ShapePoints;

			if (DebugOptions.ShowBuoyancyPoints)
			{
				for (int i = 0; i < buoyantPoints.Length; i++)
				{
					int next = (i == buoyantPoints.Length - 1) ? 0 : i + 1;
					Debug.DrawLine(buoyantPoints[i], buoyantPoints[next], Color.yellow);
				}
			}

			WaterBuoyancyPoints[2] = GetWaterLevelAtWorldX(buoyant.Rigidbody.worldCenterOfMass.x);
			List<Vector2> intersectionPoints;
			if (FindIntersectionOfFixtures(WaterBuoyancyPoints, buoyantPoints, out intersectionPoints))
			{
				float area;
				Vector2 center = ComputeCentroid(intersectionPoints, out area);

				// Fraction of the shape that is under water, if ShapeArea matches the area of
				// ShapePoints.
				float submergedRatio = area / buoyant.ShapeArea;
				float mass = buoyant.Rigidbody.mass;

				// Add drag force
				Vector2 velocity = (1f - CollisionDamping)
					* buoyant.Rigidbody.velocity
					* buoyant.Density
					* submergedRatio;
				float left = float.PositiveInfinity;
				float right = float.NegativeInfinity;
				for (int i = 0; i < intersectionPoints.Count; i++)
				{
					left = Mathf.Min(left, intersectionPoints[i].x);
					right = Mathf.Max(right, intersectionPoints[i].x);
				}
				// The wave is centred on the submerged part's horizontal span and is as wide as
				// that span.
				AddImpact(new Vector2((left + right) * 0.5f, center.y), right - left, velocity);

				if(!buoyant.IsBeingDragged)
				{
					// Bouyant force
					if (buoyant.Density > 0f)
					{
						// Upward, because gravity points down: mass 1, ratio 0.5, density 2 and
						// gravity -9.81 give about 2.45 up, and a fully submerged body with
						// density 1 is held up by a force equal to its weight.
						Vector2 buoyantForce = -mass * (submergedRatio / buoyant.Density) * UnityEngine.Physics2D.gravity;
						buoyant.Rigidbody.AddForceAtPosition(buoyantForce, center);
						if (DebugOptions.ShowBuoyancyForce)
						{
							Debug.DrawRay(center, buoyantForce, Color.black);
						}
					}

					// Add dampening force
					Vector2 centerVelocity = buoyant.Rigidbody.GetPointVelocity(center);
					// Slows the body at the submerged centroid, more strongly the deeper it sits.
					Vector2 drag = -CollisionDamping * (1f + submergedRatio) * mass * centerVelocity;
					buoyant.Rigidbody.AddForceAtPosition(drag, center);
					if (DebugOptions.ShowBuoyancyDrag)
					{
						Debug.DrawRay(center, drag, Color.cyan);
					}

					// Add torque for floaty effect
					float torque = submergedRatio * -buoyant.Rigidbody.angularVelocity * Mathf.Deg2Rad * mass;
					buoyant.Rigidbody.AddTorque(torque);
					if (DebugOptions.ShowBuoyancyDrag)
					{
						Debug.DrawRay(buoyant.Rigidbody.worldCenterOfMass + 0.5f * Vector2.right, torque * Vector2.up, Color.magenta);
					}
				}

				if (DebugOptions.ShowBuoyancyIntersection)
				{
					// Show center positions
					DrawCross(center, Color.green);
					DrawCross(buoyant.Rigidbody.worldCenterOfMass, Color.blue);

					// Draw intersection shape
					for (int i = 0; i < intersectionPoints.Count; i++)
					{
						int next = (i == intersectionPoints.Count - 1) ? 0 : i + 1;
						Debug.DrawLine(intersectionPoints[i], intersectionPoints[next], Color.red);
					}
				}
			}
		}

		private void DrawCross(Vector2 position, Color color)
		{
			SagoDebug.Debug.DrawCross(position, color, 0.1f, 0f, true);
		}

		/// <summary>
		/// Scalar 2D cross product: positive when b turns counterclockwise from a.
		/// </summary>
		private static float Cross(Vector2 a, Vector2 b)
		{
			return (a.x * b.y) - (a.y * b.x);
		}

		private static Vector2 Cross(Vector2 a, float s)
		{
			return new Vector2(s * a.y, -s * a.x);
		}

		private static Vector2 Cross(float s, Vector2 a)
		{
			return new Vector2(-s * a.y, s * a.x);
		}

		private static float Dot(Vector2 a, Vector2 b)
		{
			return a.x * b.x + a.y * b.y;
		}

		/// <summary>
		/// Compute the center of gravity or centroid of a shape and its area, given the shape's vertices.
		/// http://en.wikipedia.org/wiki/Centroid
		/// </summary>
		public static Vector2 ComputeCentroid(List<Vector2> vs, out float area)
		{
			int count = vs.Count;
			Vector2 c = Vector2.zero;
			area = 0f;

			Vector2 pRef = Vector2.zero;//(0,0)
			const float inv3 = 1.0f / 3.0f;

			for (int i = 0; i < count; ++i)
			{
				// Triangle vertices.
				Vector2 p1 = pRef;
				Vector2 p2 = vs[i];
				Vector2 p3 = i + 1 < count ? vs[i + 1] : vs[0];

				Vector2 e1 = p2 - p1;
				Vector2 e2 = p3 - p1;

				float D = Cross(e1, e2);

				float triangleArea = 0.5f * D;
				area += triangleArea;

				// Area weighted centroid
				c += triangleArea * inv3 * (p1 + p2 + p3);
			}

			// Centroid
			if (area > float.Epsilon)
			{
				c *= 1.0f / area;
			}
			else
			{
				// If we counted 0 area triangles
				area = 0;
			}

			return c;
		}// compute 2d centroid

		/// <summary>
		/// True when p lies strictly to the left of the directed edge cp1 to cp2; for a
		/// counterclockwise clip polygon that is the inside.
		/// </summary>
		bool Inside(Vector2 cp1, Vector2 cp2, Vector2 p)
		{
			return ((cp2.x - cp1.x) * (p.y - cp1.y)) > ((cp2.y - cp1.y) * (p.x - cp1.x));
		}

		/// <summary>
		/// Where the infinite lines through cp1, cp2 and through s, e cross, found from the 2x2
		/// determinant. It is called only when Inside places s and e on different sides of the
		/// edge.
		/// </summary>
		Vector2 Intersection(Vector2 cp1, Vector2 cp2, Vector2 s, Vector2 e)
		{
			Vector2 dc = new Vector2(cp1.x - cp2.x, cp1.y - cp2.y);
			Vector2 dp = new Vector2(s.x - e.x, s.y - e.y);
			float n1 = cp1.x * cp2.y - cp1.y * cp2.x;
			float n2 = s.x * e.y - s.y * e.x;
			float n3 = 1.0f / (dc.x * dp.y - dc.y * dp.x);
			return new Vector2((n1 * dp.x - n2 * dc.x) * n3, (n1 * dp.y - n2 * dc.y) * n3);
		}

		/// <summary>
		/// Sutherland-Hodgman clipping: the water polygon is cut by each edge of the body's shape
		/// in turn, keeping what lies to the left of that edge, so the shape must be convex and
		/// counterclockwise and have at least one point. The result is the submerged polygon, and
		/// false is returned as soon as nothing is left.
		/// </summary>
		bool FindIntersectionOfFixtures(Vector2[] waterPoints, Vector2[] buoyantPoints, out List<Vector2> outputVertices)
		{
			// http://rosettacode.org/wiki/Sutherland-Hodgman_polygon_clipping#JavaScript
			// https://en.wikipedia.org/wiki/Sutherland%E2%80%93Hodgman_algorithm
			outputVertices = new List<Vector2>(waterPoints);
			List<Vector2> clipPolygon = new List<Vector2>(buoyantPoints);
			Vector2 A = clipPolygon[clipPolygon.Count - 1];
			for (int j = 0; j < clipPolygon.Count; j++)
			{
				Vector2 B = clipPolygon[j];
				if(outputVertices.Count == 0)
				{
					// Nothing to work with skip the rest
					return false;
				}
				List<Vector2> current = new List<Vector2>(outputVertices.ToArray());
				outputVertices.Clear();
				Vector2 S = current[current.Count - 1];
				for (int i = 0; i < current.Count; i++)
				{
					Vector2 E = current[i];
					if (Inside(A, B, E))
					{
						if (!Inside(A, B, S))
						{
							outputVertices.Add(Intersection(A, B, S, E));
						}
						outputVertices.Add(E);
					}
					else if (Inside(A, B, S))
					{
						outputVertices.Add(Intersection(A, B, S, E));
					}
					S = E;
				}
				A = B;
			}
			return outputVertices.Count != 0;
		}

		#endregion
	}
}
