// Stand-in for the Unity engine's Android bridge (AndroidJavaObject, AndroidJavaClass, AndroidJNI, AndroidJNIHelper):
// no Java VM runs here. A Java method call runs the public method of that name on the stand-in object;
// UnityPlayer.currentActivity is AndroidActivity, the game's activity and plugin (store, push, device).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct jvalue
    {
        public IntPtr l;
    }

    public class AndroidJavaObject : IDisposable
    {
        /// <summary>Calls the Java method: the public method of that name on this stand-in object.</summary>
        public void Call(string methodName, params object[] args)
        {
            Invoke(methodName, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return (T)Invoke(methodName, args);
        }

        object Invoke(string methodName, object[] args)
        {
            var method = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(m => m.Name == methodName && m.DeclaringType != typeof(AndroidJavaObject) && m.GetParameters().Length == args.Length)
                ?? throw new InvalidOperationException("java.lang.NoSuchMethodError: " + methodName);
            return method.Invoke(this, args);
        }

        public T GetStatic<T>(string fieldName)
        {
            return StaticField(fieldName) is T value ? value : default(T);
        }

        internal virtual object StaticField(string fieldName)
        {
            return null;
        }

        public IntPtr GetRawObject()
        {
            return JNIHandles.Of(this);
        }

        public IntPtr GetRawClass()
        {
            return JNIHandles.Of(GetType());
        }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        readonly string className;

        public AndroidJavaClass(string className)
        {
            this.className = className;
        }

        internal override object StaticField(string fieldName)
        {
            return className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity" ? AndroidActivity.Current : null;
        }
    }

    public static class AndroidJNI
    {
        public static int AttachCurrentThread()
        {
            return 0;
        }

        public static void CallVoidMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
        {
            var target = (AndroidJavaObject)JNIHandles.Get(obj);
            target.Call((string)JNIHandles.Get(methodID), args.Select(a => JNIHandles.Get(a.l)).ToArray());
        }
    }

    public static class AndroidJNIHelper
    {
        public static IntPtr ConvertToJNIArray(Array array)
        {
            return JNIHandles.Of(array);
        }

        public static IntPtr GetMethodID(IntPtr javaClass, string methodName)
        {
            return JNIHandles.Of(methodName);
        }
    }

    /// <summary>JNI references: a handle stands for a stand-in object, array, class or method name.</summary>
    static class JNIHandles
    {
        static readonly List<object> refs = new List<object>();

        public static IntPtr Of(object o)
        {
            lock (refs)
            {
                refs.Add(o);
                return new IntPtr(refs.Count);
            }
        }

        public static object Get(IntPtr handle)
        {
            lock (refs)
                return handle == IntPtr.Zero ? null : refs[handle.ToInt32() - 1];
        }
    }

    /// <summary>
    /// The game's Android activity with its plugin. Results go back as UnitySendMessage does: to the
    /// object named DeviceMng, by method name with one string, on the next frame. The store knows
    /// <see cref="Products"/> and answers every purchase unpaid (user cancelled, -1005) unless a test
    /// sets <see cref="StorePays"/>; the push service hands out a registration id.
    /// </summary>
    public class AndroidActivity : AndroidJavaObject
    {
        const string Receiver = "DeviceMng";

        /// <summary>The store's products: SKU, then price, title and description as the store shows them.</summary>
        public static readonly Dictionary<string, string[]> Products = new Dictionary<string, string[]>
        {
            { "pebble_10", new[] { "$0.99", "10 Pebbles", "A pouch of 10 pebbles." } },
            { "pebble_30", new[] { "$2.49", "30 Pebbles", "A bag of 30 pebbles." } },
            { "pebble_100", new[] { "$6.99", "100 Pebbles", "A box of 100 pebbles." } },
        };

        /// <summary>Only a test sets this: the store then answers a purchase paid and consumed.</summary>
        public static bool StorePays;

        /// <summary>The push registration id this device holds, once registered.</summary>
        public static string RegistrationId;

        static int orders;

        internal static AndroidActivity Current { get; } = new AndroidActivity();

        static void UnitySendMessage(string method, string value)
        {
            var target = Engine.Objects.Where(o => o.name == Receiver && o.activeInHierarchy)
                .SelectMany(o => o.components.OfType<MonoBehaviour>()).FirstOrDefault();
            if (target != null)
                target.StartCoroutine(NextFrame(target, method, value));
        }

        static IEnumerator NextFrame(MonoBehaviour target, string method, string value)
        {
            yield return null;
            target.SendMessage(method, value);
        }

        public void InAppInit_U(string[] skus)
        {
            UnitySendMessage("InAppInit_Result", "true");
            UnitySendMessage("InAppItemList_Result", string.Join("|", skus.Where(Products.ContainsKey)
                .Select(sku => sku + "#" + string.Join("#", Products[sku]))));
        }

        public void InAppBuyItem_U(string itemId)
        {
            if (!StorePays)
            {
                UnitySendMessage("InAppBuyItem_Result", "-1005");
                return;
            }
            string order = "GPA.3312-5521-8870-" + (++orders).ToString("D5");
            string purchase = "{\"orderId\":\"" + order + "\",\"packageName\":\"com.veltafen.handtalk\",\"productId\":\"" + itemId
                + "\",\"purchaseTime\":" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + ",\"purchaseState\":0,\"purchaseToken\":\"token." + order + "\"}";
            UnitySendMessage("InAppConsume_Result", "{\"Result\":0,\"purchaseData\":\"" + purchase.Replace("\"", "\\\"") + "\"}");
        }

        public string GCMCheckId(string senderId)
        {
            return RegistrationId;
        }

        public void GCMRegister(string senderId)
        {
            RegistrationId = "APA91b" + senderId + Guid.NewGuid().ToString("N");
            UnitySendMessage("GCMRegister_Result", RegistrationId);
        }

        public void Vibrate(int time) { }

        public void CopyToClipboard(string text) { }

        public bool IsDeviceRooted()
        {
            return false;
        }

        public string GetSignature()
        {
            return "3082030d308201f5a00302010202045f1c2a7b";
        }

        public string GetVersion()
        {
            return "1.0.0";
        }

        public long GetPackageSize()
        {
            return 18734592L;
        }
    }
}
