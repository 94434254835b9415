/*
 * Wraps Unity's Android Java bridge through reflection, so this code never names AndroidJavaObject
 * or AndroidJavaClass at compile time. Setup must run first, because it builds the Java object
 * that Call then invokes. CallStatic builds a new class wrapper on every call. Every call path
 * finds the bridge method with getMethod by name and genericness, then passes the method name and
 * the packed argument array.
 */
using System;
using System.Reflection;

namespace PlayerIOClient.Internal
{
    internal class AndroidJavaProxy
    {
        /// <summary>
        /// Null until Setup runs; calling Call before Setup throws on GetType.
        /// </summary>
        private object androidObject;
        public AndroidJavaProxy()
        {
        }
        public void Setup(string classname, params object[] args)
        {
            Type ajoType = getUnityType("UnityEngine.AndroidJavaObject");
            // The constructor gets two arguments: the class name, and args as one array that the
            // bridge treats as its parameter list.
            this.androidObject = Activator.CreateInstance(ajoType, new object[] { classname, args });
        }
        public void Call(string method, params object[] args)
        {
            MethodInfo callNonGeneric = getMethod(androidObject.GetType(), "Call");
            callNonGeneric.Invoke(androidObject, new object[] { method, args });
        }

        public ReturnType Call<ReturnType>(string method, params object[] args)
        {
            // Picks the generic overload of Call and closes it over ReturnType, so the Java result
            // comes back as that type.
            MethodInfo callMethod = getMethod(androidObject.GetType(), "Call", true).MakeGenericMethod(new Type[] { typeof(ReturnType) });
            return (ReturnType)callMethod.Invoke(androidObject, new object[] { method, args });
        }

        public static ReturnType CallStatic<ReturnType>(string classname, string method, params object[] args)
        {
            Type androidJavaClass = getUnityType("UnityEngine.AndroidJavaClass");
            object ajc = Activator.CreateInstance(androidJavaClass, new object[] { classname });
            MethodInfo callStaticMethod = getMethod(androidJavaClass, "CallStatic", true).MakeGenericMethod(new Type[] { typeof(ReturnType) });
            return (ReturnType)callStaticMethod.Invoke(ajc, new object[] { method, args });
        }

        /// <summary>
        /// Returns the first public method whose name matches and whose IsGenericMethod equals
        /// isGeneric, or null when none does. If several overloads fit, the one GetMethods lists
        /// first wins.
        /// </summary>
        private static MethodInfo getMethod(Type t, string name, bool isGeneric = false)
        {

            MethodInfo[] methods = t.GetMethods();
            for (int i = 0; i < methods.Length; i++)
            {
                if (methods[i].Name.Equals(name) && methods[i].IsGenericMethod == isGeneric)
                {
                    return methods[i];
                }
            }
            return null;
        }

        private static Type getUnityType(string type)
        {
            // This is to make the different versions of Unity Work differently.
            return Type.GetType(type + ", " + typeof(UnityEngine.RuntimePlatform).Assembly.FullName);
        }

    }
}
