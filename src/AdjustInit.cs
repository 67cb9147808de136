/*
 * Sets up the AdjustManager singleton at startup. Init enables it, points IAPManager's
 * verification success and failure callbacks at it, then calls InitAndroid. InitAndroid registers
 * each tracked category through AddType, which returns a TypeData that AddData fills with
 * threshold-value and identifier pairs, and then calls FinishInit. The Type given per category
 * (Daily, Repeat, Level, Unique) tells AdjustManager how to treat that category's thresholds.
 */
using System;
using UnityEngine;

public class AdjustInit
{
	public AdjustInit ()
	{
	}

	/// <summary>
	/// Entry point that must run before purchase verification can report to AdjustManager.
	/// </summary>
	public static void Init ()
	{
		SingletonClass<AdjustManager>.Singleton.SetEnable();
		// The method group binds VerfyPurchase to the singleton instance returned here, so later
		// verification successes with three strings go to that instance.
		IAPManager.verifySuccess = new System.Action<string, string, string>(SingletonClass<AdjustManager>.Singleton.VerfyPurchase); 
		// A failed verification carries no arguments and is reported as one fixed event through
		// VerifyFailed.
		IAPManager.verifyFailed = new System.Action(VerifyFailed);
		// Runs on every platform; this method has no platform check.
		InitAndroid();
	}

	/// <summary>
	/// Every AddType call reuses the same local, so each AddData applies to the category most
	/// recently added above it.
	/// </summary>
	public static void InitAndroid()
	{
		// Daily category with thresholds 3, 10 and 15, each paired with its own identifier.
		AdjustManager.TypeData type = SingletonClass<AdjustManager>.Singleton.AddType("life", AdjustManager.Type.Daily);
		type.AddData(3, "odcw3m");
		type.AddData(10, "cwrkgs");
		type.AddData(15, "faleve");

		type = SingletonClass<AdjustManager>.Singleton.AddType("time", AdjustManager.Type.Daily);
		type.AddData(1200, "b318yx");
		type.AddData(2400, "2nhk1c");
		type.AddData(3600, "wgdwu7");
		type.AddData(4800, "3tofq4");

		type = SingletonClass<AdjustManager>.Singleton.AddType("daily_login", AdjustManager.Type.Repeat);
		type.AddData(3, "pthmu6");
		type.AddData(5, "f6lqet");
		type.AddData(7, "qcrdh4");


		type = SingletonClass<AdjustManager>.Singleton.AddType("pass_lv", AdjustManager.Type.Level);
		type.AddData(1, "qzsnlf");
		type.AddData(5, "ud1tmr");
		type.AddData(10, "aoj151");
		type.AddData(20, "vw72x5");
		type.AddData(30, "uucamv");
		type.AddData(50, "x52x2z");
		type.AddData(100, "rrnq66");
		type.AddData(150, "rvc7fx");
		type.AddData(200, "2gwzjo");
		type.AddData(250, "mnct1x");
		type.AddData(300, "4e4zy3");
		type.AddData(350, "lo9j60");
		type.AddData(400, "h245rd");

		type = SingletonClass<AdjustManager>.Singleton.AddType("open_shop", AdjustManager.Type.Unique);
		type.AddData(5, "mcovqf");
		type.AddData(10, "a741yu");
		type.AddData(15, "v3l1gm");

		type = SingletonClass<AdjustManager>.Singleton.AddType("coins_times", AdjustManager.Type.Repeat);
		type.AddData(1000, "xxpt54");
		type.AddData(5500, "h5mb3m");
		type.AddData(22000, "bykucw");
		type.AddData(45000, "ecksef");
		type.AddData(115000, "y5mgji");
		type.AddData(250000, "l4n4k9");
		type.AddData(12000, "i309ro");
		type.AddData(25000, "4bmege");
		type.AddData(65000, "36xg28");
		type.AddData(150000, "vl3ayy");
	

		type = SingletonClass<AdjustManager>.Singleton.AddType("coins_user", AdjustManager.Type.Daily);
		type.AddData(1000, "dn2snj");
		type.AddData(5500, "3vk0r1");
		type.AddData(22000, "dvv6qc");
		type.AddData(45000, "k0y3nn");
		type.AddData(115000, "kv7tl1");
		type.AddData(250000, "1zlv9q");
		type.AddData(12000, "qsao9r");
		type.AddData(25000, "7nkz5t");
		type.AddData(65000, "r3vwmf");
		type.AddData(150000, "s8hgth");

		// Uses the four-argument AddData overload: all entries share one identifier and differ by
		// threshold, revenue and currency. The thresholds match the coin amounts above, so 5500
		// pairs with 4.99 USD and 250000 with 99.99 USD.
		type = SingletonClass<AdjustManager>.Singleton.AddType("purchase", AdjustManager.Type.Repeat);
		type.AddData(1000, "b5avjs", 0.99f, "USD");
		type.AddData(5500, "b5avjs", 4.99f, "USD");
		type.AddData(22000, "b5avjs", 9.99f, "USD");
		type.AddData(45000, "b5avjs", 19.99f, "USD");
		type.AddData(115000, "b5avjs", 49.99f, "USD");
		type.AddData(250000, "b5avjs", 99.99f, "USD");
		type.AddData(12000, "b5avjs", 9.99f, "USD");
		type.AddData(25000, "b5avjs", 19.99f, "USD");
		type.AddData(65000, "b5avjs", 49.99f, "USD");
		type.AddData(150000, "b5avjs", 99.99f, "USD");

		type = SingletonClass<AdjustManager>.Singleton.AddType("buy_bomb", AdjustManager.Type.Unique);
		type.AddData(3, "ms0ly9");
		type.AddData(5, "d4azlq");
		type.AddData(7, "fgb1nm");

		type = SingletonClass<AdjustManager>.Singleton.AddType("buy_ball", AdjustManager.Type.Unique);
		type.AddData(3, "il635h");
		type.AddData(5, "7tert1");
		type.AddData(7, "spi432");

		type = SingletonClass<AdjustManager>.Singleton.AddType("buy_bombball", AdjustManager.Type.Unique);
		type.AddData(3, "21cb0a");
		type.AddData(5, "n7o3rz");
		type.AddData(7, "dx19w6");

		// Unique thresholds 1 through 8, each with a distinct identifier.
		type = SingletonClass<AdjustManager>.Singleton.AddType("pay_user", AdjustManager.Type.Unique);
		type.AddData(1, "fyhm9s");
		type.AddData(2, "la16z0");
		type.AddData(3, "atbscs");
		type.AddData(4, "dookgm");
		type.AddData(5, "gm1ac7");
		type.AddData(6, "dcbaeb");
		type.AddData(7, "zhz6a8");
		type.AddData(8, "6bcb4c");

		type = SingletonClass<AdjustManager>.Singleton.AddType("watch_time", AdjustManager.Type.Unique);
		type.AddData(3, "j9vdol");
		type.AddData(10, "lx44su");
		type.AddData(17, "h34izf");

		type = SingletonClass<AdjustManager>.Singleton.AddType("pay_user_lv", AdjustManager.Type.Level);
		type.AddData(50, "db4ul4");
		type.AddData(100, "6m3dae");
		type.AddData(150, "9005yk");
		type.AddData(200, "n4eer2");
		type.AddData(250, "mnct1x");
		type.AddData(300, "4e4zy3");

		type = SingletonClass<AdjustManager>.Singleton.AddType("rate", AdjustManager.Type.Unique);
		type.AddData(1, "6uw72f");

		type = SingletonClass<AdjustManager>.Singleton.AddType("giftbag", AdjustManager.Type.Repeat);
		type.AddData(1, "xsc8ws");
		type.AddData(2, "7ur97g");

		type = SingletonClass<AdjustManager>.Singleton.AddType("add5step_user", AdjustManager.Type.Unique);
		type.AddData(1, "6uw72f");

		type = SingletonClass<AdjustManager>.Singleton.AddType("add5step", AdjustManager.Type.Unique);
		type.AddData(3, "a5cp1v");
		type.AddData(5, "1rcyxj");
		type.AddData(7, "ybl3r9");

		// Called only after every category is registered, so FinishInit sees the complete set.
		SingletonClass<AdjustManager>.Singleton.FinishInit();
	}

	/// <summary>
	/// Target of IAPManager.verifyFailed, set in Init; sends a fixed identifier through the
	/// singleton's TrackEvent.
	/// </summary>
	static void VerifyFailed ()
	{
		SingletonClass<AdjustManager>.Singleton.TrackEvent("sfrsl6");
	}
}
