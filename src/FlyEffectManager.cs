using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The board's effect player: keeps free pools of particles by effect name ("Effects/" + name),
/// shows them at board positions, and flies particles and sprites from one point to another in a
/// given time. CheckInit makes the one instance; BaseApplication ticks it (Update for shown and
/// delayed particles, FixedUpdate for flights).
/// Positions are local to the parent given: board positions come with y counted downwards and are
/// placed at (x, -y), flight ends are placed as they are.
/// </summary>
public class FlyEffectManager
{
    public static FlyEffectManager Singleton
    {
        get;
        private set;
    }

    public static void CheckInit()
    {
        if (Singleton == null)
        {
            Singleton = new FlyEffectManager();
        }
    }

    /// <summary>
    /// A flown particle stops emitting on arrival and goes back to its pool this much later, so
    /// its trail can fade.
    /// </summary>
    private const float FlyParticleFadeTime = 2f;

    private Dictionary<string, List<ParticleSystem>> m_freeParticleMap = new Dictionary<string, List<ParticleSystem>>();
    private List<ShowingParticle> m_showingParticles = new List<ShowingParticle>();
    private List<FlyData> m_flyList = new List<FlyData>();
    private List<UISprite> m_freeSprites = new List<UISprite>();
    private Transform m_spriteParent;

    private class ShowingParticle
    {
        public string name;
        public ParticleSystem par;
        public bool started;
        public float startTime;
        /// <summary>
        /// Seconds from its start until it is stopped; 0 leaves it until it stops by itself.
        /// </summary>
        public float playTime;
        public float stopTime;
    }

    private class FlyData
    {
        public string name;
        public ParticleSystem par;
        public UISprite sprite;
        public Vector2 fromPos;
        public Vector2 toPos;
        public float time;
        public float delay;
        public float elapsed;
        public Action callback;
    }

    /// <summary>
    /// Pre-fills the pool of name under trans up to count; nothing in low-memory mode or when the
    /// pool holds count already. With resetScale the copies get scale one under trans.
    /// </summary>
    public void AddParticleToFreeList(string name, Transform trans, int count, bool resetScale = false)
    {
        if (GlobalVars.LowMemMode)
        {
            return;
        }
        List<ParticleSystem> parList = GetFreeList(name);
        int number = count - parList.Count;
        for (int i = 0; i < number; i++)
        {
            ParticleSystem par = CreateParticle(name, trans);
            if (par == null)
            {
                return;
            }
            if (resetScale)
            {
                par.transform.localScale = Vector3.one;
            }
            parList.Add(par);
        }
    }

    /// <summary>
    /// Shows the effect at board position (x, y) under parent: after delay seconds, stopped after
    /// playTime seconds (0: when it stops by itself), then back to its pool. sound, when given, is
    /// played with it. Returns the particle, or null when the effect is missing.
    /// </summary>
    public ParticleSystem AddPartile(string name, string sound, int x, int y, Transform parent, float delay = 0, float playTime = 0)
    {
        return AddPartileWithScale(name, sound, x, y, parent, delay, playTime, Vector3.one);
    }

    public ParticleSystem AddPartileWithScale(string name, string sound, int x, int y, Transform parent, float delay, float playTime, Vector3 scale)
    {
        ParticleSystem par = TakeParticle(name, parent);
        if (par == null)
        {
            return null;
        }
        par.transform.localPosition = new Vector3(x, -y, 0);
        par.transform.localScale = scale;

        ShowingParticle showing = new ShowingParticle();
        showing.name = name;
        showing.par = par;
        showing.startTime = Time.time + delay;
        showing.playTime = playTime;
        m_showingParticles.Add(showing);
        if (delay <= 0)
        {
            Start(showing);
        }

        if (!string.IsNullOrEmpty(sound))
        {
            Util.PlaySound(sound);
        }
        return par;
    }

    /// <summary>
    /// Flies the effect from fromPos to toPos in time seconds under parent; callback runs on
    /// arrival.
    /// </summary>
    public void AddFlyPartile(string name, Vector2 fromPos, Vector2 toPos, float time, Transform parent, Action callback = null)
    {
        ParticleSystem par = TakeParticle(name, parent);
        if (par == null)
        {
            if (callback != null)
            {
                callback();
            }
            return;
        }
        par.transform.localPosition = new Vector3(fromPos.x, fromPos.y, 0);
        par.transform.localScale = Vector3.one;
        StartParticle(par);

        FlyData data = new FlyData();
        data.name = name;
        data.par = par;
        data.fromPos = fromPos;
        data.toPos = toPos;
        data.time = time;
        data.callback = callback;
        m_flyList.Add(data);
    }

    /// <summary>
    /// Flies the sprite spriteName from fromPos to toPos in time seconds, after delay seconds,
    /// using the free sprites made by AddFreeFlySprite (more are made there when they run out).
    /// The sprite kind names the atlas its art comes from; every kind uses the same free sprites.
    /// </summary>
    public void AddFlyEffect(EffectSprite spriteKind, string spriteName, Vector2 fromPos, Vector2 toPos, float time, float delay)
    {
        UISprite sprite = TakeSprite();
        sprite.spriteName = spriteName;
        sprite.transform.localPosition = new Vector3(fromPos.x, fromPos.y, 0);
        sprite.transform.localScale = Vector3.one;
        sprite.gameObject.SetActive(delay <= 0);

        FlyData data = new FlyData();
        data.name = spriteName;
        data.sprite = sprite;
        data.fromPos = fromPos;
        data.toPos = toPos;
        data.time = time;
        data.delay = delay;
        m_flyList.Add(data);
    }

    /// <summary>
    /// Makes count free fly sprites under parent, which also becomes the parent of those made
    /// later.
    /// </summary>
    public void AddFreeFlySprite(int count, Transform parent)
    {
        m_spriteParent = parent;
        for (int i = 0; i < count; i++)
        {
            UISprite sprite = CreateSprite();
            sprite.gameObject.SetActive(false);
            m_freeSprites.Add(sprite);
        }
    }

    /// <summary>
    /// Drops every effect, shown, waiting, flying or free, when the board is left; pending
    /// callbacks do not run.
    /// </summary>
    public void ReleasePartilePool()
    {
        foreach (KeyValuePair<string, List<ParticleSystem>> pair in m_freeParticleMap)
        {
            for (int i = 0; i < pair.Value.Count; i++)
            {
                DestroyObject(pair.Value[i]);
            }
        }
        m_freeParticleMap.Clear();
        for (int i = 0; i < m_showingParticles.Count; i++)
        {
            DestroyObject(m_showingParticles[i].par);
        }
        m_showingParticles.Clear();
        for (int i = 0; i < m_flyList.Count; i++)
        {
            DestroyObject(m_flyList[i].par);
            DestroyObject(m_flyList[i].sprite);
        }
        m_flyList.Clear();
        for (int i = 0; i < m_freeSprites.Count; i++)
        {
            DestroyObject(m_freeSprites[i]);
        }
        m_freeSprites.Clear();
        m_spriteParent = null;
    }

    /// <summary>
    /// Starts delayed particles whose time has come, stops timed ones, and pools the stopped.
    /// </summary>
    public void Update()
    {
        for (int i = m_showingParticles.Count - 1; i >= 0; i--)
        {
            ShowingParticle showing = m_showingParticles[i];
            if (showing.par == null)
            {
                m_showingParticles.RemoveAt(i);
                continue;
            }
            if (!showing.started)
            {
                if (Time.time >= showing.startTime)
                {
                    Start(showing);
                }
                continue;
            }
            if (showing.stopTime > 0 && Time.time >= showing.stopTime)
            {
                showing.stopTime = 0f;
                showing.par.Stop();
            }
            if (!showing.par.isPlaying)
            {
                m_showingParticles.RemoveAt(i);
                FreeParticle(showing.name, showing.par);
            }
        }
    }

    /// <summary>
    /// Moves the flights in a straight line; a finished particle stops emitting and fades, a
    /// finished sprite goes back to the free sprites.
    /// </summary>
    public void FixedUpdate()
    {
        for (int i = m_flyList.Count - 1; i >= 0; i--)
        {
            FlyData data = m_flyList[i];
            Transform trans = data.par != null ? data.par.transform : (data.sprite != null ? data.sprite.transform : null);
            if (trans == null)
            {
                m_flyList.RemoveAt(i);
                continue;
            }
            if (data.delay > 0)
            {
                data.delay -= Time.deltaTime;
                if (data.delay > 0)
                {
                    continue;
                }
                trans.gameObject.SetActive(true);
            }

            data.elapsed += Time.deltaTime;
            float t = data.time > 0 ? Mathf.Clamp01(data.elapsed / data.time) : 1f;
            Vector2 pos = Vector2.Lerp(data.fromPos, data.toPos, t);
            trans.localPosition = new Vector3(pos.x, pos.y, trans.localPosition.z);
            if (t < 1f)
            {
                continue;
            }

            m_flyList.RemoveAt(i);
            if (data.par != null)
            {
                SetEmission(data.par, false);
                ShowingParticle showing = new ShowingParticle();
                showing.name = data.name;
                showing.par = data.par;
                showing.started = true;
                showing.stopTime = Time.time + FlyParticleFadeTime;
                m_showingParticles.Add(showing);
            }
            else
            {
                data.sprite.gameObject.SetActive(false);
                m_freeSprites.Add(data.sprite);
            }
            if (data.callback != null)
            {
                data.callback();
            }
        }
    }

    private List<ParticleSystem> GetFreeList(string name)
    {
        List<ParticleSystem> parList;
        if (!m_freeParticleMap.TryGetValue(name, out parList))
        {
            parList = new List<ParticleSystem>();
            m_freeParticleMap.Add(name, parList);
        }
        return parList;
    }

    /// <summary>
    /// A free one from the pool, moved under parent, or a new one; stopped and inactive.
    /// </summary>
    private ParticleSystem TakeParticle(string name, Transform parent)
    {
        List<ParticleSystem> parList = GetFreeList(name);
        while (parList.Count > 0)
        {
            ParticleSystem par = parList[0];
            parList.RemoveAt(0);
            if (par != null)
            {
                par.transform.parent = parent;
                return par;
            }
        }
        return CreateParticle(name, parent);
    }

    /// <summary>
    /// Sizes and speeds are scaled by Factor3D once, here.
    /// </summary>
    private ParticleSystem CreateParticle(string name, Transform parent)
    {
        UnityEngine.Object obj = Resources.Load("Effects/" + name);
        if (obj == null)
        {
            Debug.LogError("Missing effect: " + name);
            return null;
        }
        GameObject go = GameObject.Instantiate(obj) as GameObject;
        go.transform.parent = parent;
        ParticleSystem[] parts = go.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem part in parts)
        {
            part.startSize = part.startSize * BaseApplication.BaseSingleton.Factor3D;
            part.startSpeed = part.startSpeed * BaseApplication.BaseSingleton.Factor3D;
        }
        ParticleSystem par = go.GetComponent<ParticleSystem>();
        if (par == null)
        {
            GameObject.Destroy(go);
            return null;
        }
        par.Stop(true);
        go.SetActive(false);
        return par;
    }

    private void Start(ShowingParticle showing)
    {
        showing.started = true;
        showing.stopTime = showing.playTime > 0 ? Time.time + showing.playTime : 0f;
        StartParticle(showing.par);
    }

    private void StartParticle(ParticleSystem par)
    {
        par.gameObject.SetActive(true);
        SetEmission(par, true);
        par.Play();
    }

    private void FreeParticle(string name, ParticleSystem par)
    {
        par.Stop(true);
        par.gameObject.SetActive(false);
        GetFreeList(name).Add(par);
    }

    private void SetEmission(ParticleSystem par, bool enabled)
    {
        ParticleSystem[] parts = par.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem part in parts)
        {
            ParticleSystem.EmissionModule em = part.emission;
            em.enabled = enabled;
        }
    }

    private UISprite TakeSprite()
    {
        while (m_freeSprites.Count > 0)
        {
            UISprite sprite = m_freeSprites[0];
            m_freeSprites.RemoveAt(0);
            if (sprite != null)
            {
                return sprite;
            }
        }
        return CreateSprite();
    }

    private UISprite CreateSprite()
    {
        GameObject go = new GameObject("FlySprite");
        go.transform.parent = m_spriteParent;
        go.transform.localScale = Vector3.one;
        return go.AddComponent<UISprite>();
    }

    private static void DestroyObject(Component comp)
    {
        if (comp != null)
        {
            GameObject.Destroy(comp.gameObject);
        }
    }
}
