/*
 * A reward popup: Show stores a title sprite and a GameRewards set, then pops the window up
 * through LoginState. OnShow clones a hidden template row once for each reward, centres the clones
 * 110 units apart and staggers their particle effects. Closing hides the body and flies the
 * rewards from the clones' positions to the HUD; half a second after the flight ends, the mission
 * window opens. The clones are destroyed only once the hide effect finishes, which empties the
 * list before the next OnShow.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIGetReward : UIWindow
{
    /// <summary>
    /// Template row, kept inactive. Its clones are placed under the same parent.
    /// </summary>
    Transform m_item;

    private List<GameObject> m_items = new List<GameObject>();

    private Transform m_starL;
    private Transform m_starR;
    private UISprite m_tileSprite;
    private Transform m_body;

    private GameRewards m_rewards;
    private string m_tileSpriteName;

    /// <summary>
    /// Guards OnBackKey so that repeated presses during a flight start it only once. OnShow resets
    /// it.
    /// </summary>
    private bool m_flying;

    public override void OnCreate()
    {
        base.OnCreate();
        m_tileSprite = GetChildComponent<UISprite>("Title");
        m_starL = GetChildComponent<Transform>("StarL");
        m_starR = GetChildComponent<Transform>("StarR");
        m_body = GetChildComponent<Transform>("Body");
        m_item = GetChildComponent<Transform>("Body/Items/Item");
        AddChildComponentMouseClick("CloseBtn", OnBackKey);

        m_item.gameObject.SetActive(false);

        UISprite sprite = GetChildComponent<UISprite>("DarkSide");
        // Each dark overlay is 200 units wider than the screen, so it covers the full width at any
        // resolution.
        sprite.width = CastleApplication.Singleton.Width + 200;
        sprite = GetChildComponent<UISprite>("DarkFrame-T");
        sprite.width = CastleApplication.Singleton.Width + 200;
        sprite = GetChildComponent<UISprite>("DarkFrame-B");
        sprite.width = CastleApplication.Singleton.Width + 200;
    }

    public override void OnShow()
    {
        base.OnShow();
        m_body.gameObject.SetActive(true);
        m_flying = false;

        SingletonClass<HudManager>.Instance.ShowRes();
        SingletonClass<HudManager>.Instance.ShowStageBtn();
        m_tileSprite.spriteName = m_tileSpriteName;
        m_tileSprite.MakePixelPerfect();

        // After the pixel-perfect resize, the stars sit on the title's left and right edges.
        m_starL.transform.localPosition = new Vector3(-m_tileSprite.width / 2, 0);
        m_starR.transform.localPosition = new Vector3(m_tileSprite.width / 2, 0);

        int dis = 110;

        int startX = 0;
        // Computes the first x so the row is centred on 0. With 4 items, -(3*110)/2 = -165 gives
        // -165, -55, 55, 165. With 3 items, -(2/2)*110 = -110 gives -110, 0, 110.
        if (m_rewards.Items.Count % 2 == 0)
        {
            startX = -(m_rewards.Items.Count - 1) * dis / 2;
        }
        else
        {
            startX = -(m_rewards.Items.Count - 1) / 2 * dis;
        }

        for (int i = 0; i < m_rewards.Items.Count; i++)
        {
			GameObject obj = Util.CopyObject(m_item.gameObject, m_item.parent);
			obj.SetActive(true);

            obj.transform.localPosition = new Vector3(startX + dis * i, 0);

            RefreshItem(obj.transform, m_rewards.Items[i]);
            

            ParticleSystem particle = obj.transform.FindChild<ParticleSystem>("Particle");
			ParticleSystem.MainModule pm = particle.main;
			// Each item's particle starts 0.2 s after the previous one.
			pm.startDelay = 0.2f * i;

            m_items.Add(obj);
        }
    }

    /// <summary>
    /// Gold uses the coin sprite, and every other reward uses a sprite named after its ItemId. The
    /// count label is hidden when the value is 1 or less, though its text is still set.
    /// </summary>
    public static void RefreshItem(Transform trans, GameRewards.RewardValue reward)
    {
        UISprite icon = trans.FindChild<UISprite>("Icon");
        if (reward.Type == GameRewardType.Gold)
        {
            icon.spriteName = "ItemCoin";
        }
        else
        {
            icon.spriteName = reward.ItemId.ToString();
        }

        UILabel num = trans.FindChild<UILabel>("Num");
        num.gameObject.SetActive(reward.Value > 1);
        num.text = reward.Value.ToString();
    }

    public override void OnHideEffectPlayOver()
    {
        base.OnHideEffectPlayOver();
        SingletonClass<HudManager>.Instance.RefreshMenu();

        // Removing the clones here stops rows from piling up across showings, since OnShow always
        // makes new ones.
        for (int i = 0; i < m_items.Count; i++)
        {
            UnityEngine.Object.Destroy(m_items[i]);
        }

        m_items.Clear();
    }

    public static void Show(string titleSprite, GameRewards rewards)
    {
        UIGetReward window = UIWindowManager.Singleton.GetUIWindow<UIGetReward>();
        window.m_rewards = rewards;
        window.m_tileSpriteName = titleSprite;
        LoginState.Instance.PopUpWindow(window);
    }

    /// <summary>
    /// base.OnBackKey is not called. Closing here means starting the reward flight.
    /// </summary>
    public override void OnBackKey()
    {
        if (m_flying)
            return;
        m_flying = true;

        // The clone transforms are the flight start points, in the same order as m_rewards.Items.
        Transform[] fromItems = new Transform[m_items.Count];
        for (int i = 0; i < fromItems.Length; i++)
        {
            fromItems[i] = m_items[i].transform;
        }

        m_body.gameObject.SetActive(false);
        // The body is hidden first so only the flying rewards stay visible. The completion
        // callback waits 0.5 s and then opens the mission window.
        SingletonClass<HudManager>.Instance.PlayFlyRewards(m_rewards, fromItems, () =>
        {
            Timer.AddDelayFunc(0.5f, () =>
            {
                CastleApplication.Singleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIMission>());
            });


        }, 0.6f);
    }
}
