/*
 * Builds local reminder notifications from a config table, gated by an on/off flag persisted in
 * DB. The constructor reads the flag and the table rows, then builds once. Update rebuilds every
 * five minutes, and OpenNotification, CloseNotification and OnReduceHeart rebuild or clear when
 * the player's state changes. Each rebuild calls ClearNotification before calling AddNotification
 * for each entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class CastleNotification : SingletonClass<CastleNotification>
{
    private class NotificationData
    {
        public string type;
        public int hour;
        public string content;
    }
    private class LocalNotification
    {
        public int notificationTime;
        public NotificationData data;
    }
    private List<NotificationData> m_notificationData = new List<NotificationData>();
    private bool m_isOpen;
    private int lastTick=0;
    public CastleNotification()
    {
        m_isOpen = DB.GetInt("CastleNotificationOpen") == 1;
        // Each config row maps values[1] to type, values[2] to the hour and values[3] to the
        // content. int.Parse throws on a non-numeric hour.
        CapsConfig.LoadConfigFile("CastleNotification", delegate(string[] values)
        {
            NotificationData data = new NotificationData();
            data.type = values[1];
            data.hour = int.Parse(values[2]);
            data.content = values[3];

            m_notificationData.Add(data);
        });
        lastTick = Environment.TickCount;
        RefreshNotification();
    }


    public void Update()
    {
        // 300000 ms is five minutes of Environment.TickCount.
        if(Environment.TickCount  - lastTick > 300000)
        {
            RefreshNotification();
            lastTick = Environment.TickCount;
        }
    }
    public void RefreshNotification()
    {
        if (!m_isOpen)
        {
            return;
        }
        ClearNotification();
        for (int i = 0; i < m_notificationData.Count; i++)
        {
            NotificationData data = m_notificationData[i];
            if (data.type == "heartfull")
            {
                int seconds = GetHeartFullTime();
                // A heart-full reminder is added only when the refill takes longer than one heart
                // interval. It fires 60 seconds after the refill completes.
                if (seconds > CapsConfig.Instance.GetHeartInterval)
                {
                    LocalNotification notification = new LocalNotification();
                    notification.data = data;
                    notification.notificationTime = seconds + 60;
                    AddNotification(notification);
                }
            }
            if(data.type == "offline")
            {
                LocalNotification notification = new LocalNotification();
                notification.data = data;
                // The offline reminder is scheduled hour*3600 seconds out. Example: 24 gives
                // 86400.
                notification.notificationTime = data.hour * 3600;
                AddNotification(notification);
            }
        }
    }

    public void OnReduceHeart()
    {
        // Rebuilds only when the refill time exceeds one interval, matching the condition
        // RefreshNotification uses for heart-full reminders.
        int seconds = GetHeartFullTime();
        if (seconds > CapsConfig.Instance.GetHeartInterval)
        {
            RefreshNotification();
        }
    }

    private int GetHeartFullTime()
    {
        // Stays 0 when hearts are already at the maximum.
        int seconds = 0;
        if (HeartManager.HeartCount < HeartManager.MaxHeartCount)
        {
            // Adds the time remaining for the current heart to one whole interval for each further
            // missing heart. Example: max 5, count 2, interval 1800 gives remaining + 1800*2.
            int interval = HeartManager.GetHeartInterval();
            seconds = interval - (int)(GlobalVars.TimeUtcNow - HeartManager.GetHeartTime).TotalSeconds;
            if (HeartManager.HeartCount + 1 < HeartManager.MaxHeartCount)
            {
                seconds += interval * (HeartManager.MaxHeartCount - HeartManager.HeartCount - 1);
            }
        }
        return seconds;
    }

    private void ClearNotification()
    {

    }

    private void AddNotification(LocalNotification notification)
    {

    }

    public void OpenNotification()
    {
        // The flag is persisted and set before RefreshNotification runs, because that method
        // returns early while the flag is off.
        DB.SetInt("CastleNotificationOpen", 1);
        m_isOpen = true;
        SystemNotificationAuthorize();
        RefreshNotification();
    }

    public void CloseNotification()
    {
        DB.SetInt("CastleNotificationOpen", 0);
        m_isOpen = false;
        ClearNotification();
    }
    public bool IsNotificationOpen()
    {
        return m_isOpen;
    }
    private void SystemNotificationAuthorize()
    {
    }
}
