// Stand-in for the Unity engine's Android bridge (AndroidJavaObject, AndroidJNI): no Java VM runs here.
using System;

namespace UnityEngine
{
    public struct jvalue
    {
        public IntPtr l;
    }

    public class AndroidJavaObject : IDisposable
    {
        public void Call(string methodName, params object[] args) { }

        public T Call<T>(string methodName, params object[] args)
        {
            return default(T);
        }

        public T GetStatic<T>(string fieldName)
        {
            return default(T);
        }

        public IntPtr GetRawObject()
        {
            return IntPtr.Zero;
        }

        public IntPtr GetRawClass()
        {
            return IntPtr.Zero;
        }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }
    }

    public static class AndroidJNI
    {
        public static int AttachCurrentThread()
        {
            return 0;
        }

        public static void CallVoidMethod(IntPtr obj, IntPtr methodID, jvalue[] args) { }
    }

    public static class AndroidJNIHelper
    {
        public static IntPtr ConvertToJNIArray(Array array)
        {
            return IntPtr.Zero;
        }

        public static IntPtr GetMethodID(IntPtr javaClass, string methodName)
        {
            return IntPtr.Zero;
        }
    }
}
