/*
 * Pools and animates fly-to-target effects, which are sprites or particle systems launched from a
 * start point and pulled toward an attractor point, plus pooled prefab effects and one-off
 * particles. The Add methods take an object from a free list or create one, place it, and append
 * it to m_effectList. Update advances each one's velocity every frame. Once an effect passes the
 * target on the x axis, Update either recycles it through RemoveData or, for particles, stops
 * emission and parks it for two seconds before pooling. InitInGame and InitInMap find the panels
 * and template sprites that new objects are cloned from and parented under, so they must run
 * before effects of those kinds are requested.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class CastleFlyEffectManager : SingletonClass<CastleFlyEffectManager> 
{
    private UISprite m_gameElemSprite;
    private UISprite m_uiSingleSprite;
    private UISprite m_uiBoardSprite;
    private CastleFlyEffectAttractor m_collectAttractor;
    private CastleFlyEffectAttractor m_collectFallAttractor;
    private CastleFlyEffectAttractor m_engergyGetAttractor;
    private CastleFlyEffectAttractor m_engergyFullAttractor;
    private CastleFlyEffectAttractor m_hudflyAttractor;
    private CastleFlyEffectAttractor m_missionStarAttractor;
    private Transform m_flyPanel;
    private Transform m_overlayWindow;
    public const float Resistance = 2f;
    /// <summary>
    /// Effects currently flying. Update walks it backwards so RemoveAt(i) does not skip entries.
    /// </summary>
    private List<FlyEffectData> m_effectList = new List<FlyEffectData>();
    /// <summary>
    /// Recycled sprite shells. Only GameElemSprite entries are kept here; RemoveData destroys other
    /// sprite kinds.
    /// </summary>
    private List<FlyEffectData> m_freeSpriteEffectList = new List<FlyEffectData>();
    /// <summary>
    /// Recycled particle shells. Their particle is null until GetFreeFlyEffect fetches one from
    /// m_freeParticleMap.
    /// </summary>
    private List<FlyEffectData> m_freePartileEffectList = new List<FlyEffectData>();
    /// <summary>
    /// Particles that have reached their target and wait until m_waitForEnd, in game time, before
    /// being pooled.
    /// </summary>
    private List<FlyEffectData> m_waitToRemoveParticle = new List<FlyEffectData>();
    /// <summary>
    /// Particles created by AddPartileNoBuffer. Update destroys each one as soon as it reports
    /// stopped.
    /// </summary>
    private List<DelayParticle> m_particleListNoBuffer = new List<DelayParticle>();
    /// <summary>
    /// Idle pooled prefab instances keyed by effect name. AddNewEffect moves them into
    /// m_newEffectList when handed out.
    /// </summary>
    public Dictionary<string, List<NewEffect>> m_freeNewEffects = new Dictionary<string, List<NewEffect>>();
    public List<NewEffect> m_newEffectList = new List<NewEffect>();
    /// <summary>
    /// Inactive, stopped particle systems keyed by their prefab name under Resources/Effects.
    /// </summary>
    private Dictionary<string, List<ParticleSystem>> m_freeParticleMap = new Dictionary<string, List<ParticleSystem>>();
    public Transform FlyPanel
    {
        get
        {
            return m_flyPanel;
        }
    }

    /// <summary>
    /// Loads six attractor assets once. The public Get...Attractor methods convert these assets
    /// into the runtime attractor types that the Add methods consume.
    /// </summary>
    public CastleFlyEffectManager()
    {
        m_collectAttractor = Resources.Load<CastleFlyEffectAttractor>("Attractor/Collect");
        m_collectFallAttractor = Resources.Load<CastleFlyEffectAttractor>("Attractor/CollectFall");
        m_engergyGetAttractor = Resources.Load<CastleFlyEffectAttractor>("Attractor/EnergyGet");
        m_engergyFullAttractor = Resources.Load<CastleFlyEffectAttractor>("Attractor/EnergyFull");
        m_hudflyAttractor = Resources.Load<CastleFlyEffectAttractor>("Attractor/HudFlyEffect");
        m_missionStarAttractor = Resources.Load<CastleFlyEffectAttractor>("Attractor/MissionStar");
    }

    public int GetFlyingEffectCount()
    {
        return m_effectList.Count;
    }
    

    /// <summary>
    /// Finds FlyPanel as a sibling of the game area, along with the two sprite templates that
    /// GetFreeFlyEffect clones for in-game sprites.
    /// </summary>
    public void InitInGame()
    {
        m_flyPanel = GameState.Instance.GameArea.transform.parent.Find("FlyPanel");
        m_gameElemSprite = m_flyPanel.FindChild<UISprite>("FlyObj/UIGameElement");
        m_uiSingleSprite = m_flyPanel.FindChild<UISprite>("FlyObj/UISingle");
    }
    
    
    public void InitInMap()
    {
        // Looks under UI anchor index 1. If no OverLayWindow exists there, one is instantiated
        // from Resources and reset to the anchor's origin with unit scale. This window is also the
        // parent for pooled particles.
        Transform trans = UIWindowManager.Singleton.UIAnchorObject[1].transform;
        m_overlayWindow = trans.Find("OverLayWindow");

        if(m_overlayWindow == null)
        {
            m_overlayWindow = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>("StartObjects/OverLayWindow")).transform;
            m_overlayWindow.transform.parent = trans;
            m_overlayWindow.transform.localPosition = Vector3.zero;
            m_overlayWindow.transform.localScale = Vector3.one;
        }
        m_uiBoardSprite = m_overlayWindow.FindChild<UISprite>("FlyObj/UIBoard");
	}

    public void Update()
    {
        for (int i = m_effectList.Count - 1; i >= 0; i--)
        {
            FlyEffectData data = m_effectList[i];
            if (data.moveCase == EffectCase.Attractor)
            {
                Vector2 cur = new Vector2(data.trans.localPosition.x, data.trans.localPosition.y);
                // During the wait window after attractor.startTime, gravity is subtracted with a
                // weight that falls linearly from 1 to 0. Example: with a wait of 0.5 s and 0.25 s
                // elapsed, the weight is 0.5, times dt times 3.
                if (Time.realtimeSinceStartup <= data.attractor.startTime + data.attractor.startAttractWaitTime)
                {
                    data.curSpeed -= data.attractor.gravity * ((data.attractor.startTime + data.attractor.startAttractWaitTime - Time.realtimeSinceStartup) / data.attractor.startAttractWaitTime) * Time.deltaTime * 3;
                }
                else
                {
                    // After the wait, drag is applied first and then acceleration toward the
                    // target. The pull factor is 1.5 beyond 1500 units, and (1500 - distance)/300
                    // inside it. Example: a distance of 1200 gives 1, and a distance of 0 gives 5.
                    data.curSpeed *= (1 - Time.deltaTime * data.attractor.resistance);
                    float factor = 1.5f;
                    if ((data.attractor.attractorPos - cur).magnitude < 1500)
                    {
                        factor = (1500 - (data.attractor.attractorPos - cur).magnitude) / 300;
                    }

                    data.curSpeed += (data.attractor.attractorPos - cur).normalized * factor * data.attractor.attractorAcc * Time.deltaTime * 2;
                }
                // The speed is capped at 600. Since the position step below uses dt*2, movement is
                // at most 1200 local units per second.
                if(data.curSpeed.magnitude > 600)
                {
                    data.curSpeed = data.curSpeed.normalized * 600;
                }
                data.trans.localPosition = new Vector3(data.trans.localPosition.x + data.curSpeed.x * Time.deltaTime * 2, data.trans.localPosition.y + data.curSpeed.y * Time.deltaTime * 2, data.trans.localPosition.z);
                
                cur = new Vector2((data.trans.localPosition).x, data.trans.localPosition.y);
                // Arrival is judged on x alone. The effect counts as arrived once it has crossed
                // the target's x, moving in the direction from fromPos toward the target.
                if ((data.attractor.attractorPos.x < data.attractor.fromPos.x && cur.x < data.attractor.attractorPos.x) ||
                    (data.attractor.attractorPos.x > data.attractor.fromPos.x && cur.x > data.attractor.attractorPos.x))
                {
                    // Particles are parked so their live particles can fade out. Sprites are
                    // recycled at once. Both paths run the completion action once.
                    if (data.effectCase == EffectSprite.Particle)
                    {
                        AddWaitRemoveParticle(data);
                    }
                    else
                    {
                        RemoveData(data);
                    }
                        m_effectList.RemoveAt(i);
                }
            }
        }

        for (int i = m_waitToRemoveParticle.Count - 1; i >= 0; i--)
        {
            FlyEffectData data = m_waitToRemoveParticle[i];
            // This check uses game time, whereas the flight above uses Time.realtimeSinceStartup.
            // A zero deadline means none is set.
            if (data.m_waitForEnd > 0f && Timer.GetGameTimeSinceStartUp() > data.m_waitForEnd)
            {
                data.m_waitForEnd = 0;
                RemoveData(data);
                m_waitToRemoveParticle.RemoveAt(i);
            }
        }

        for (int i = m_particleListNoBuffer.Count - 1; i >= 0; i--)
        {
            DelayParticle par = m_particleListNoBuffer[i];
            // Unbuffered particles are never pooled; once stopped, each one's GameObject is
            // destroyed.
            if (par.par.isStopped)
            {
                GameObject.Destroy(par.par.gameObject);
                m_particleListNoBuffer.RemoveAt(i);
            }
        }
    }



    /// <summary>
    /// Snaps the particle onto the target and sets a two-second game-time deadline. It disables
    /// emission across the whole hierarchy so existing particles finish without new ones spawning.
    /// </summary>
    private void AddWaitRemoveParticle(FlyEffectData data)
    {
        data.trans.localPosition = new Vector3(data.attractor.attractorPos.x, data.attractor.attractorPos.y);
        data.m_waitForEnd = Timer.GetGameTimeSinceStartUp() + 2f;
        SetEmission(data.particle, false);
        if (data.action != null)
        {
            Action action = data.action;
            // The action is cleared before it is invoked, so the later RemoveData for this entry
            // does not fire it a second time.
            data.action = null;
            action();
        }
        m_waitToRemoveParticle.Add(data);
    }

    /// <summary>
    /// Returns the data shell and its object to the matching pools, then runs any pending action
    /// once. startTime is reset to 0 on every path.
    /// </summary>
    private void RemoveData(FlyEffectData data)
    {
        data.startTime = 0f;
        if (data.particle != null)
        {
            m_freePartileEffectList.Add(data);
            data.particle.Stop();
            data.particle.gameObject.SetActive(false);
            // The key is present because GetAPartile registers every name it serves.
            m_freeParticleMap[data.partileName].Add(data.particle);
            data.particle = null;
        }
        else if (data.sprite != null)
        {
            if (data.effectCase == EffectSprite.GameElemSprite)
            {
                data.sprite.gameObject.SetActive(false);
                m_freeSpriteEffectList.Add(data);
            }
            else
            {
                // UI sprite kinds are destroyed, and their data shell is dropped, not pooled.
                GameObject.Destroy(data.sprite.gameObject);
            }
        }


        if (data.action != null)
        {
            Action action = data.action;
            data.action = null;
            action();
        }
	}

    /// <summary>
    /// Loads and instantiates the prefab on every call, with no pooling. Returns null if the prefab
    /// root has no ParticleSystem. Position is set in world space after parenting to the overlay
    /// window.
    /// </summary>
    public ParticleSystem AddPartileNoBuffer(string name, Vector3 position)
    {
        GameObject go = GameObject.Instantiate(Resources.Load("Effects/" + name) as GameObject) as GameObject;
        ParticleSystem par = go.GetComponent<ParticleSystem>();

        if (par == null)
        {
            return null;
        }
        ParticleSystem.EmissionModule em = par.emission;
        em.enabled = true;
        par.gameObject.SetActive(true);
        par.Play();
        par.transform.parent = m_overlayWindow;
        par.transform.position = position;
        par.transform.localScale = Vector3.one;
        DelayParticle dpar = new DelayParticle();
        dpar.name = name;
        dpar.par = par;
        par.gameObject.SetActive(true);
        par.Play();
        dpar.startTime = 0f;
        m_particleListNoBuffer.Add(dpar);
        return par;
    }

    public void AddFlyEffectWithAttractor(CastleFlyAttractor attractor, EffectSprite flyEffectCase, string name, Action action)
    {
        // Update divides by startAttractWaitTime during the wait phase, so a near-zero value is
        // logged. The call still proceeds.
        if(attractor.startAttractWaitTime < 0.001f)
        {
            Debug.LogError("startAttractWaitTime == 0");
        }
        FlyEffectData data = GetFreeFlyEffect(flyEffectCase, name);
        data.sprite.gameObject.SetActive(true);
        data.sprite.width = (int)GameUtil.BlockWidth;
        data.sprite.height = (int)GameUtil.BlockHeight;
        data.sprite.transform.localPosition = new Vector3(attractor.fromPos.x, attractor.fromPos.y, 0);
        // In-game sprites use the block size and the current block area's scale. Other kinds use
        // unit scale, and MakePixelPerfect overrides the block size set above with the sprite's
        // native size.
        if (flyEffectCase == EffectSprite.GameElemSprite || flyEffectCase == EffectSprite.UISIngleSprite)
        {
            data.sprite.width = (int)GameUtil.BlockWidth;
            data.sprite.height = (int)GameUtil.BlockHeight;
            data.sprite.transform.localScale = new Vector3(GameLogic.Singleton.CurrentBlockArea.BlockScaleX, GameLogic.Singleton.CurrentBlockArea.BlockScaleY, 0);
        }
        else
        {
            data.sprite.transform.localScale = Vector3.one;
            data.sprite.MakePixelPerfect();
        }

        data.attractor = attractor;
        // Vector2 is a struct, so the flight velocity is a per-effect copy. The attractor itself
        // is a shared reference.
        data.curSpeed = attractor.startSpeed;

        data.action = action;

        data.moveCase = EffectCase.Attractor;

        m_effectList.Add(data);
    }
    
    public void AddFlyPartileWithAttractor(CastleFlyAttractor attractor, string name, Action action)
    {
        if (attractor.startAttractWaitTime < 0.001f)
        {
            Debug.LogError("startAttractWaitTime == 0");
        }
        FlyEffectData data = GetFreeFlyEffect(EffectSprite.Particle, name);
        data.particle.gameObject.SetActive(true);
        // Emission must be turned back on, because AddWaitRemoveParticle switches it off before a
        // particle is pooled.
        SetEmission(data.particle, true);
        data.particle.transform.localScale = Vector3.one;
        data.particle.transform.localPosition = new Vector3(attractor.fromPos.x, attractor.fromPos.y, 0);

        data.attractor = attractor;
        data.curSpeed = attractor.startSpeed;

        data.action = action;

        data.moveCase = EffectCase.Attractor;

        m_effectList.Add(data);
    }


    /// <summary>
    /// Prewarms the pool for one prefab name up to count instances. It does nothing in low-memory
    /// mode. Example: with 2 pooled and count 5, it creates 3; with count 2 or less, it creates
    /// none.
    /// </summary>
    public void AddParticleToFreeList(string name, Transform trans, int count, bool resetScale = false)
    {
        if (GlobalVars.LowMemMode)
        {
            return;
        }
        List<ParticleSystem> parList;
        if(!m_freeParticleMap.TryGetValue(name, out parList))
        {
            parList = new List<ParticleSystem>();
            m_freeParticleMap.Add(name, parList);
        }
        int number = 0;
        if (parList.Count < count)
        {
            number = count - parList.Count;
        }

        if (number == 0)
        {
            return;
        }

        GameObject go = null;
        ParticleSystem par = null;
        UnityEngine.Object obje = Resources.Load("Effects/" + name);
        for (int i = 0; i < number; i++)
        {
            go = GameObject.Instantiate(obje) as GameObject;
            go.transform.parent = trans;
            if (resetScale)
            {
                go.transform.localScale = Vector3.one;
            }
            ParticleSystem[] parList1 = go.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem part in parList1)
            {
                // Size and speed are scaled by Factor3D on every child system. GetAPartile applies
                // the same scaling, so pooled and runtime-loaded copies match.
                part.startSize = part.startSize * BaseApplication.BaseSingleton.Factor3D;
                part.startSpeed = part.startSpeed * BaseApplication.BaseSingleton.Factor3D;
            }
            par = go.GetComponent<ParticleSystem>();
            par.Stop(true);
            go.SetActive(false);
            parList.Add(par);
        }
    }

    /// <summary>
    /// Particle shells are reused last-in first-out; game-element sprite shells are reused first-in
    /// first-out. Other sprite kinds are always built fresh from the template matching their kind.
    /// A reused sprite keeps its earlier size and scale until the caller resets them.
    /// </summary>
    private FlyEffectData GetFreeFlyEffect(EffectSprite flyCase, string name)
    {
        if (flyCase == EffectSprite.Particle)
        {
            if (m_freePartileEffectList.Count != 0)
            {
                FlyEffectData data = m_freePartileEffectList[m_freePartileEffectList.Count - 1];
                data.action = null;
                m_freePartileEffectList.RemoveAt(m_freePartileEffectList.Count - 1);
                data.particle = GetAPartile(name);
                data.trans = data.particle.transform;
                data.partileName = name;
                return data;
            }
        }
        else if (flyCase == EffectSprite.GameElemSprite)
        {
            if(m_freeSpriteEffectList.Count > 0)
            {
                FlyEffectData data = m_freeSpriteEffectList[0];
                data.action = null;
                m_freeSpriteEffectList.RemoveAt(0);
                data.sprite.spriteName = name;
                return data;
            }
        }
        FlyEffectData res = new FlyEffectData();
        if (flyCase == EffectSprite.Particle)
        {
            res.particle = GetAPartile(name);
            res.trans = res.particle.transform;
            res.partileName = name;
            res.trans.localScale = Vector3.one;
        }
        else
        {
            GameObject go;
            if (flyCase == EffectSprite.GameElemSprite)
            {
                go = GameObject.Instantiate<GameObject>(m_gameElemSprite.gameObject);
                go.transform.parent = m_flyPanel;
            }else if(flyCase == EffectSprite.UIBoardSpriteOnUI)
            {
                go = GameObject.Instantiate<GameObject>(m_uiBoardSprite.gameObject);
                go.transform.parent = m_overlayWindow;
            }
            else
            {
                go = GameObject.Instantiate<GameObject>(m_uiSingleSprite.gameObject);
                go.transform.parent = m_flyPanel;
            }
            go.transform.localScale = Vector3.one;
            res.sprite = go.GetComponent<UISprite>();
            res.sprite.spriteName = name;
            res.trans = res.sprite.transform;
        }
        res.effectCase = flyCase;
        return res;
    }

    /// <summary>
    /// Takes the oldest pooled system for this name and reparents it to the overlay window.
    /// Otherwise it loads the prefab at runtime, which is logged as a lag source. Pooled and
    /// runtime-loaded systems are handed back inactive and stopped, and the caller activates them.
    /// </summary>
    public ParticleSystem GetAPartile(string name)
    {
        List<ParticleSystem> parList;
        if (!m_freeParticleMap.TryGetValue(name, out parList))
        {
            parList = new List<ParticleSystem>();
            m_freeParticleMap.Add(name, parList);
        }

        GameObject go = null;
        ParticleSystem par = null;

        UnityEngine.Object obje;
        if (parList.Count > 0)
        {
            par = parList[0];
            par.Stop(true);

            go = parList[0].gameObject;
            go.transform.parent = m_overlayWindow;
            parList.RemoveAt(0);
        }
        else
        {
            obje = Resources.Load("Effects/" + name) ;
            Debug.Log("Load Effect " + name + " In Runtime, will case lag!!!!!");
            if(obje == null)
            {
                Debug.LogError("缺少效果:" + name);
                // A missing prefab is logged and yields null.
                return null;
            }
            go = GameObject.Instantiate(obje) as GameObject;
            go.transform.parent = m_overlayWindow;

            par = go.GetComponent<ParticleSystem>();
            ParticleSystem[] parList1 = go.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem part in parList1)
            {
                part.Stop();
                part.startSize = part.startSize * BaseApplication.BaseSingleton.Factor3D;
                part.startSpeed = part.startSpeed * BaseApplication.BaseSingleton.Factor3D;
            }

            go.SetActive(false);
        }
        return par;
    }

    /// <summary>
    /// Tops the pool for name up to num instances. The first new one is loaded under parent, and
    /// the rest are cloned from it with the loop index appended to the name. Example: with 1 free
    /// and num 4, it loads one and makes two clones suffixed 1 and 2.
    /// </summary>
    public void AddFreeNewEffect(string name, Transform parent, int num)
    {
        if (!m_freeNewEffects.ContainsKey(name))
        {
            m_freeNewEffects.Add(name, new List<NewEffect>());
        }
        List<NewEffect> freeEffects = m_freeNewEffects[name];
        int addNum = num - freeEffects.Count;
        GameObject effect = null;
        for (int i = 0; i < addNum; i++)
        {
            GameObject par;
            if (i == 0)
            {
                effect = Util.LoadPrefabAtParent("Effects/" + name, parent);
                effect.SetActive(false);
                par = effect;
            }
            else
            {
                par = GameObject.Instantiate(effect);
                par.name = effect.name + i;
                par.transform.parent = effect.transform.parent;
                par.transform.localPosition = Vector3.zero;
                par.transform.localScale = Vector3.one;
            }
            par.SetActive(false);
            NewEffect newEffect = new NewEffect();
            newEffect.name = name;
            newEffect.obj = par;
            freeEffects.Add(newEffect);
        }
    }

    public NewEffect AddNewEffect(string name, Transform parent, float x, float y)
    {
        // parent is only used when the pool is empty. A reused instance stays under whatever
        // parent it was created with.
        if (!m_freeNewEffects.ContainsKey(name) || m_freeNewEffects[name].Count <= 0)
        {
            AddFreeNewEffect(name, parent, 1);
        }

        List<NewEffect> frees = m_freeNewEffects[name];
        NewEffect effect = frees[0];
        frees.RemoveAt(0);
        effect.obj.SetActive(true);
        // The new Vector3 has z set to 0, and x and y are local to the instance's parent.
        effect.obj.transform.localPosition = new Vector3(x, y);
        m_newEffectList.Add(effect);
        return effect;
    }
    private void SetEmission(ParticleSystem ps, bool b)
    {
        if (ps == null)
        {
            return;
        }
        ParticleSystem.EmissionModule em = ps.emission;
        em.enabled = b;
        // Recurses only into direct children that have a ParticleSystem. A child without one
        // returns at the null check, so its descendants are not visited.
        for (int i = 0; i < ps.transform.childCount; i++)
        {
            ParticleSystem child = ps.transform.GetChild(i).GetComponent<ParticleSystem>();
            SetEmission(child, b);
        }
    }

    /// <summary>
    /// Clears every action first so no completion callbacks fire, then recycles flying and parked
    /// effects. Handed-out NewEffect objects are destroyed rather than returned to
    /// m_freeNewEffects. m_particleListNoBuffer is left to Update.
    /// </summary>
    public void RemoveAll()
    {
        for (int i = m_effectList.Count - 1; i >= 0;i-- )
        {
            m_effectList[i].action = null;
            RemoveData(m_effectList[i]);
        }
        m_effectList.Clear();
        for (int i = m_waitToRemoveParticle.Count - 1; i >= 0; i--)
        {
            m_waitToRemoveParticle[i].action = null;
            RemoveData(m_waitToRemoveParticle[i]);
        }
        m_waitToRemoveParticle.Clear();
        for(int i = 0;i< m_newEffectList.Count;i++)
        {
            GameObject.Destroy(m_newEffectList[i].obj);
        }
        m_newEffectList.Clear();
    }

    public CastleFlyAttractor GetCollectAttractor()
    {
        return m_collectAttractor.ToCastleAttractor();
    }

    public CastleFlyAttractor GetCollectFallAttractor()
    {
        return m_collectFallAttractor.ToCastleAttractor();
    }

    public CastleFlyAttractor GetEnergyGetAttractor()
    {
        return m_engergyGetAttractor.ToCastleAttractor();
    }

    public CastleFlyAttractor GetEnergyFullAttractor()
    {
        return m_engergyFullAttractor.ToCastleAttractor();
    }

    /// <summary>
    /// These two return FlyAttractor rather than CastleFlyAttractor, so they cannot be passed to
    /// the Add...WithAttractor methods here.
    /// </summary>
    public FlyAttractor GetHudFlyAttractor()
    {
        return m_hudflyAttractor.ToAttractor();
    }

    public FlyAttractor GetMissionStarAttractor()
    {
        return m_missionStarAttractor.ToAttractor();
    }

    /// <summary>
    /// Per-effect state shared by the flying, parked and pooled lists. It holds either a sprite or
    /// a particle, and trans points at whichever one is set.
    /// </summary>
    public class FlyEffectData
    {
        public UISprite sprite;
        public ParticleSystem particle;
        public string partileName;
        public EffectSprite effectCase;

        /// <summary>
        /// Game-time deadline for a parked particle. 0 means no deadline is pending.
        /// </summary>
        public float m_waitForEnd = 0f;
        public Vector2 curSpeed;
        public Action action;
        public float startTime;
        public Transform trans;
        public EffectCase moveCase;
        public CastleFlyAttractor attractor;
    }

    /// <summary>
    /// Motion settings for one flight. Positions are local to the panel that holds the effect.
    /// startTime is in realtime seconds and, together with startAttractWaitTime, bounds the gravity
    /// phase in Update.
    /// </summary>
    public class CastleFlyAttractor
    {
        public float attractorAcc;
        public Vector2 attractorPos;
        public Vector2 fromPos;
        public float startAttractWaitTime;
        public Vector2 gravity;
        public float startTime;
        public Vector2 startSpeed;
        public Vector3 scale;
        public float resistance;
    }

    /// <summary>
    /// One pooled prefab instance, paired with the name of the pool it was drawn from.
    /// </summary>
    public class NewEffect
    {
        public string name;
        public GameObject obj;
    }
}
