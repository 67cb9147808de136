/*
 * Counts named game metrics and sends an Adjust event, or a revenue event, when a metric's count
 * lands exactly on a threshold registered for it. Setup order matters: SetEnable creates the
 * collections, AddType and TypeData.AddData register metrics and thresholds, then FinishInit
 * restores saved counts, unique records and today's daily records from DB and creates the SDK
 * wrapper. Game code then moves counts through AddCount, SetCount and their once-per-day variants,
 * while Update advances timed metrics and watches for midnight. Daily counts and records are wiped
 * whenever a new day is seen at startup, on resume, or when the midnight countdown runs out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using com.adjust.sdk;
using com.adjust.sdk.purchase;
using System.Text;

/// <summary>
/// Most public entry points return early until SetEnable has run, so calls made before then are
/// dropped.
/// </summary>
public class AdjustManager : SingletonClass<AdjustManager> {
    /// <summary>
    /// Describes what to send when a threshold is hit: just an event id, or an id with amount and
    /// currency, in which case the second constructor sets isRevenue.
    /// </summary>
    public class EventData {
        public string id;
        public bool isRevenue;
        public float revenue;
        public string currency;

        public EventData(string id) {
            this.id = id;
        }
        public EventData(string id, float revenue, string currency) {
            this.id = id;
            this.revenue = revenue;
            this.currency = currency;
            isRevenue = true;
        }
    }

    public class TypeData {
        public Type type;
        public int count;
        /// <summary>
        /// Maps a threshold count to the event fired when count equals it; Dictionary.Add throws on
        /// a duplicate threshold.
        /// </summary>
        Dictionary<int, EventData> m_data = new Dictionary<int, EventData>();

        public TypeData(Type type) {
            this.type = type;
        }
        public void AddData(int value, string id) {
            m_data.Add(value, new EventData(id));
        }

        public void AddData(int value, string id, float revenue, string currency) {
            m_data.Add(value, new EventData(id, revenue, currency));
        }

        /// <summary>
        /// Fires the event for the new value if one is registered, then persists all counts; Level
        /// metrics skip saving, and SaveCount leaves them out too, so their counts live only in
        /// memory. Update writes count directly instead, so timed metrics are checked but not saved
        /// per tick.
        /// </summary>
        public void SetCount(int value) {
            count = value;
            CheckCount();
            if (type != Type.Level) {
                Singleton.SaveCount();
            }
        }

        /// <summary>
        /// Only an exact match fires: jumping from 3 to 5 with a threshold of 4 sends nothing.
        /// </summary>
        public void CheckCount() {
            if (m_data.ContainsKey(count)) {
                Singleton.TrackEvent(this, m_data[count]);
            }
        }

        public void AddCount() {
            SetCount(count + 1);
        }
    }

    /// <summary>
    /// FinishInit assigns AdjustAndroid as the implementation that receives events and
    /// pause/resume.
    /// </summary>
    public interface IAdjust {
        void TrackEvent(string id);
        void TrackRevenue(string id, float revenue, string currency);
        void OnPause();
        void OnResume();
    }

    Dictionary<string, TypeData> m_data;
    /// <summary>
    /// Running timers started by TimeStart; several entries may share a type.
    /// </summary>
    List<TimeStruct> m_times;
    /// <summary>
    /// Keys already handled today: a plain type name from AddCountDaily, or type|date|count from
    /// SetCountDaily; saved to DB and cleared at the day change.
    /// </summary>
    HashSet<string> m_dailyRecord;
    /// <summary>
    /// Entries of the form eventId|count already sent for Unique metrics, kept across runs.
    /// </summary>
    HashSet<string> m_uniqueData;
    IAdjust sdk;
    /// <summary>
    /// Seconds left until local midnight, counted down in Update.
    /// </summary>
    float todayRestTime;
    bool m_enable = false;

    DateTime Now() {
        return DateTime.Now;
    }

    public enum Type {
        Daily,//每日最多
        Repeat,//累计可以一直增加
        Unique,//累计个数中的唯一数
        Level
    }

    /// <summary>
    /// Repeated calls keep the existing collections, so registrations made earlier survive.
    /// </summary>
    public void SetEnable() {
        if (!m_enable) {
            m_data = new Dictionary<string, TypeData>();
            m_times = new List<TimeStruct>();
            m_dailyRecord = new HashSet<string>();
            m_uniqueData = new HashSet<string>();
        }
        m_enable = true;
    }

    /// <summary>
    /// Returns null while disabled; a repeated name makes Dictionary.Add throw.
    /// </summary>
    public TypeData AddType(string name, Type  type) {
        if (!m_enable) {
            return null;
        }
        var d = new TypeData(type);
        m_data.Add(name, d);
        return d;
    }

    public void FinishInit() {
        if (!m_enable) {
            return;
        }
        // Saved as name|count pairs joined by commas; each saved name must already be registered
        // through AddType or the indexer throws, so registration comes before FinishInit.
        if (DB.HasKey("AdjustCount")) {
            var arr = DB.GetString("AdjustCount").Split(',');
            foreach (var a in arr) {
                var data = a.Split('|');
                m_data[data[0]].count = int.Parse(data[1]);
            }
        }
        if (DB.HasKey("AdjustUniqueData")) {
            var arr = DB.GetString("AdjustUniqueData").Split(',');
            for (int i = 0; i < arr.Length; ++i) {
                m_uniqueData.Add(arr[i]);
            }
        }
        // Daily records are reloaded only if they were written on today's date in the current
        // short date format; any other date, or none, wipes daily data.
        var lastDate = DB.GetString("AdjustDailyDate");
        if (!string.IsNullOrEmpty(lastDate)) {
            var t = Now().ToShortDateString();
            if (t == lastDate && DB.HasKey("AdjustDailyRecord")) {
                var arr = DB.GetString("AdjustDailyRecord").Split(',');
                for (int i = 0; i < arr.Length; ++i) {
                    m_dailyRecord.Add(arr[i]);
                }
            } else {
                ClearLastDayData();
            }
        } else {
            ClearLastDayData();
        }
        // The SDK wrapper exists only from here on; the public TrackEvent checks for it.
        sdk = new AdjustAndroid();
        RefreshTodayRestTime();
    }

    /// <summary>
    /// Deleting AdjustDailyDate lets the next SaveDailyRecord stamp the new day. Only Daily metrics
    /// are zeroed; Repeat and Unique counts keep growing.
    /// </summary>
    void ClearLastDayData() {
        DB.DeleteKey("AdjustDailyDate");
        DB.DeleteKey("AdjustDailyRecord");
        m_dailyRecord.Clear();
        bool changed = false;
        foreach (var pair in m_data) {
            if (pair.Value.type == Type.Daily) {
                pair.Value.count = 0;
                changed = true;
            }
        }
        if (changed) {
            SaveCount();
        }
    }

    /// <summary>
    /// Two metrics give e.g. login|3,play|12, with Level metrics skipped; FinishInit reads the same
    /// format back.
    /// </summary>
    void SaveCount() {
        StringBuilder sb = new StringBuilder();
        bool first = true;
        foreach (var pair in m_data) {
            if (pair.Value.type == Type.Level) {
                continue;
            }
            if (first) {
                first = false;
            } else {
                sb.Append(",");
            }
            sb.Append(pair.Key);
            sb.Append("|");
            sb.Append(pair.Value.count);
        }
        DB.SetString("AdjustCount", sb.ToString());
    }

    void SaveDailyRecord() {
        StringBuilder sb = new StringBuilder();
        bool first = true;
        foreach (var pair in m_dailyRecord) {
            if (first) {
                first = false;
            } else {
                sb.Append(",");
            }
            sb.Append(pair);
        }
        DB.SetString("AdjustDailyRecord", sb.ToString());
        // The date is written only when missing, so it marks the day the current records began.
        if (!DB.HasKey("AdjustDailyDate")) {
            DB.SetString("AdjustDailyDate", Now().ToShortDateString());
        }
    }

    void SaveUniqueData() {
        bool first = true;
        StringBuilder sb = new StringBuilder();
        foreach (var id in m_uniqueData) {
            if (first) {
                first = false;
            } else {
                sb.Append(",");
            }
            sb.Append(id);
        }
        DB.SetString("AdjustUniqueData", sb.ToString());
    }

    /// <summary>
    /// A class, not a struct, so Update's t.time += d changes the entry stored in m_times.
    /// </summary>
    class TimeStruct {
        public float time;
        public string type;
    }

    public void Update() {
        if (!m_enable) {
            return;
        }
        var d = Time.deltaTime;
        if (m_times.Count > 0) {
            for (int i = 0; i < m_times.Count; ++i) {
                var t = m_times[i];
                t.time += d;
                // The metric count becomes elapsed whole seconds: at 59.9 s it is 59, and a
                // threshold of 60 fires on the first frame past 60 s. Several timers of one type
                // overwrite the same count.
                int seconds = (int)t.time;
                var data = m_data[t.type];
                if (data.count != seconds) {
                    data.count = seconds;
                    data.CheckCount();
                }
            }
        }

        // Once the countdown passes zero the day has turned, so daily data is wiped and the
        // countdown is recomputed to the next midnight.
        todayRestTime -= d;
        if (todayRestTime < 0) {
            ClearLastDayData();
            RefreshTodayRestTime();
        }
    }

    /// <summary>
    /// For Unique metrics each event id is sent once per count value: event X at count 5 stores
    /// X|5, and a later hit at count 5 is dropped, even in a later session.
    /// </summary>
    void TrackEvent(TypeData data, EventData evt) {
        if (data.type == Type.Unique) {
            var id = evt.id + "|" + data.count;
            if (!m_uniqueData.Contains(id)) {
                m_uniqueData.Add(id);
                SaveUniqueData();
            } else {
                return;
            }
        }
        _TrackEvent(evt);
    }

    /// <summary>
    /// Chooses the revenue call or the plain event call from isRevenue.
    /// </summary>
    void _TrackEvent(EventData evt) {
        if (evt.isRevenue) {
            sdk.TrackRevenue(evt.id, evt.revenue, evt.currency);
        } else {
            sdk.TrackEvent(evt.id);
        }

    }

    /// <summary>
    /// Sends an event directly, bypassing counters; does nothing before FinishInit has created the
    /// SDK wrapper.
    /// </summary>
    public void TrackEvent(string id) {
        if (!m_enable || sdk == null) {
            return;
        }
        sdk.TrackEvent(id);
    }

    public void AddCount(string type) {
        if (!m_enable) {
            return;
        }
        m_data[type].AddCount();
    }

    /// <summary>
    /// Adds one at most once per metric per day, since the type name stays in m_dailyRecord until
    /// the day changes.
    /// </summary>
    public void AddCountDaily(string type) {
        if (!m_enable) {
            return;
        }
        var t = Now();
        string timeStr = t.ToShortDateString();
        if (!m_dailyRecord.Contains(type)) {
            m_dailyRecord.Add(type);
            m_data[type].AddCount();
            SaveDailyRecord();
        }
    }

    public void SetCount(string type, int count) {
        if (!m_enable) {
            return;
        }
        m_data[type].SetCount(count);
    }

    public void SetCountDaily(string type, int count) {
        if (!m_enable) {
            return;
        }
        var t = Now();
        string timeStr = t.ToShortDateString();
        // The key includes the count, so one metric can be set to different values on one day but
        // to each value only once; a stored type|date|5 blocks a second set to 5 today.
        string val = type + "|" + timeStr + "|" + count;
        if (!m_dailyRecord.Contains(val)) {
            m_dailyRecord.Add(val);
            m_data[type].SetCount(count);
            SaveDailyRecord();
        }
    }

    /// <summary>
    /// Starts a timer at zero; the metric's count follows it in Update until TimeEnd.
    /// </summary>
    public void TimeStart(string type) {
        if (!m_enable) {
            return;
        }
        m_times.Add(new TimeStruct() { time = 0, type = type });
    }

    public void TimeEnd(string type) {
        if (!m_enable) {
            return;
        }
        for (int i = 0; i < m_times.Count; ++i) {
            if (m_times[i].type == type) {
                m_times.RemoveAt(i);
                // Steps back after RemoveAt so the element that shifted into slot i is checked
                // too; every timer of that type is removed.
                --i;
            }
        }
    }

    /// <summary>
    /// Stores the pause date so OnResume can tell whether the day changed while the app was in the
    /// background.
    /// </summary>
    public void OnPause() {
        if (!m_enable) {
            return;
        }
        DB.SetString("AdjustPauseTime", Now().ToShortDateString());
        sdk.OnPause();
    }

    public void OnResume() {
        if (!m_enable) {
            return;
        }
        if (DB.HasKey("AdjustPauseTime")) {
            var lastDate = DB.GetString("AdjustPauseTime");
            var t = Now().ToShortDateString();
            // Any date difference, forward or back, is treated as a new day.
            if (lastDate != t) {
                ClearLastDayData();
                RefreshTodayRestTime();
            }
        }
        sdk.OnResume();
    }

    /// <summary>
    /// Parsing today's short date string yields midnight, and one day later is the next midnight;
    /// at 18:30 the gap is 5.5 h, so 19800 seconds.
    /// </summary>
    void RefreshTodayRestTime() {
        var t = Now();
        string timeStr = t.ToShortDateString();
        DateTime nextDay = DateTime.Parse(timeStr).AddDays(1);
        var v = nextDay - t;
        todayRestTime = (float)v.TotalSeconds;
    }

    /*  日常登录天数打点:
        每次启动游戏判断当天是否登录过
        如果当天已经登录过则不进行操作
        如果当天没登录过则判断登录记录中昨天是否登录过
        如果登录过则将登录记录设置为下一天并打当天的日常天数
        如果没登录过则将登录记录设置为当天，打点数清零
        登录记录存放第一次登录的时间和最后登录的时间
         */
    public void OnLogin() {
        // Formatting and parsing with the invariant culture lets stored login records read back
        // the same whatever the device locale.
        var data = Now().ToString("d", System.Globalization.CultureInfo.InvariantCulture);
        var dataTime = DateTime.Parse(data, System.Globalization.CultureInfo.InvariantCulture);
        if (DB.HasKey("AdjustLoginInfo")) {
            // Stored as firstDate|lastDate of the current login streak.
            var recordStr = DB.GetString("AdjustLoginInfo").Split('|');
            var firstTime = DateTime.Parse(recordStr[0], System.Globalization.CultureInfo.InvariantCulture);
            var lastTime = DateTime.Parse(recordStr[1], System.Globalization.CultureInfo.InvariantCulture);
            var t = dataTime - lastTime;
            // Same day as the last login: nothing to record.
            if (t.Days == 0) {
                return;
            } else if (t.Days == 1) {

                // Consecutive day: streak length is days since the first date plus one, e.g. first
                // login on day 0, last on day 3, today day 4 gives 5, so daily_login is set to 5.
                t = dataTime - firstTime;
                Singleton.SetCountDaily("daily_login", t.Days + 1);
                DB.SetString("AdjustLoginInfo", recordStr[0] + "|" + data);
                return;
            }
        }
        // No record, or a gap other than 0 or 1 days, starts a new streak at today.
        DB.SetString("AdjustLoginInfo", data + "|" + data);

    }


    
     //
     // The verification delegate. We use the same in this scene.
     // In your app you should define two different functions to
     // better implement the division of responsibilities in your app
     // but creating more boilerplate just for the sake of this should
     // not be the case. Your, call, of course...
     //
    private void VerificationInfoDelegate(ADJPVerificationInfo verificationInfo) {
        Debug.Log("Verification info arrived to unity callback!");
        Debug.Log("Message: " + verificationInfo.Message);
        Debug.Log("Status code: " + verificationInfo.StatusCode);
        Debug.Log("Verification state: " + verificationInfo.VerificationState);
    }

    //
    // How you can trigger verification serverside.
    // For your business specific parameters, please contact your
    // technical account contact at adjust.
    //
    public void VerfyPurchase(string itemSKU, string itemToken, string developerPayload) {
        Debug.Log("Adjust Purchase verify start");

        // The result arrives in VerificationInfoDelegate, which only logs it.
        AdjustPurchase.VerifyPurchaseAndroid(
            itemSKU,     // productID
            itemToken,  // token from PlayStore purchase
            developerPayload, // developerPayload from PlayStore purchase
            VerificationInfoDelegate, // callback defined to receive verification info
            "AdjustPurchase");// Must exactly match the name of the GameObject to which you attach this script
    }

}
