/*
 * Lets unit tests reach the non-public static fields and the instance methods of
 * MELBETRA.NVR.TUNNEL.Forwarder through reflection. A static constructor resolves that type once
 * into m_privateType from an assembly-qualified name. The static properties read or write
 * Forwarder's fields by name through that handle. The instance methods forward calls through the
 * PrivateObject held by the BaseShadow base. Tests first wrap a live Forwarder with AttachShadow,
 * because Refresh, PLink, Start and Stop have no object to run on until that wrapper exists.
 */
namespace MELBETRA.NVR.TUNNEL
{
    using System;
    using Microsoft.VisualStudio.TestTools.UnitTesting;
    
    
    /// <summary>
    ///Forwarder_Accessor 的 Accessor 類別。這個類別的目的是允許
    ///私有類別和方法從特製的單元測試環境存取。
    ///</summary>
    [ShadowingAttribute("MELBETRA.NVR.TUNNEL.Forwarder")]
    public class Forwarder_Accessor : BaseShadow, IForwarder_Accessor
    {
        
        /// <summary>
        /// Shared by all accessor instances and by the static properties; the static constructor
        /// sets it once, and the runtime runs that constructor before any of these members is first
        /// used.
        /// </summary>
        protected static PrivateType m_privateType;
        
        /// <summary>
        ///Forwarder_Accessor 建構函式的 Accessor。
        ///</summary>
        public Forwarder_Accessor(PrivateObject privateObject) : 
                base(privateObject)
        {
        }
        
        /// <summary>
        ///Forwarder_Accessor 靜態建構函式的 Accessor。
        ///</summary>
        static Forwarder_Accessor()
        {
            // Lookup depends on this assembly name string matching the loaded assembly; if the
            // name or version differs, type initialization fails and every member of this class
            // throws.
            m_privateType = new PrivateType("MELBETRA.NVR.TUNNEL, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null", "MELBETRA.NVR.TUNNEL.Forwarder");
        }
        
        /// <summary>
        ///取得正在由這個 Accessor 類別存取的底層類別
        ///。
        ///</summary>
        public static PrivateType ShadowedType
        {
            get
            {
                return m_privateType;
            }
        }
        
        public static Forwarder_Accessor AttachShadow(object target)
        {
            // Pairs the target with the Forwarder type so that member lookups search Forwarder's
            // declared members; the target should therefore be a Forwarder instance.
            return new Forwarder_Accessor(new PrivateObject(target, m_privateType));
        }
        
        /// <summary>
        ///靜態屬性 lstPlinkInstance 的 Accessor
        ///</summary>
        [ShadowingAttribute("lstPlinkInstance")]
        public static global::System.Collections.Generic.Dictionary<string, global::System.Diagnostics.Process> lstPlinkInstance
        {
            get
            {
                // Returns the reference stored in the field, so adding or removing entries through
                // it changes the same dictionary the Forwarder code reads.
                return ((global::System.Collections.Generic.Dictionary<string, global::System.Diagnostics.Process>)(m_privateType.GetStaticField("lstPlinkInstance")));
            }
            set
            {
                m_privateType.SetStaticField("lstPlinkInstance", value);
            }
        }
        
        /// <summary>
        ///靜態屬性 syncObject 的 Accessor
        ///</summary>
        [ShadowingAttribute("syncObject")]
        public static object syncObject
        {
            set
            {
                // An accessor wrapper is unwrapped to the object it shadows, so the field receives
                // the real object and not the test-side wrapper; any other value, including null,
                // is stored as given.
                m_privateType.SetStaticField("syncObject", ((value is BaseShadow) 
                                ? ((BaseShadow)(value)).Target : value));
            }
        }
        
        /// <summary>
        ///靜態屬性 syncMethod 的 Accessor
        ///</summary>
        [ShadowingAttribute("syncMethod")]
        public static object syncMethod
        {
            set
            {
                // Uses the same unwrapping rule as syncObject before storing the value.
                m_privateType.SetStaticField("syncMethod", ((value is BaseShadow) 
                                ? ((BaseShadow)(value)).Target : value));
            }
        }
        
        /// <summary>
        ///靜態屬性 lstMRE 的 Accessor
        ///</summary>
        [ShadowingAttribute("lstMRE")]
        public static global::System.Collections.Generic.Dictionary<string, global::System.Threading.ManualResetEvent> lstMRE
        {
            get
            {
                // Like lstPlinkInstance, this returns the live dictionary, so a test can inspect
                // or seed entries keyed by string.
                return ((global::System.Collections.Generic.Dictionary<string, global::System.Threading.ManualResetEvent>)(m_privateType.GetStaticField("lstMRE")));
            }
            set
            {
                m_privateType.SetStaticField("lstMRE", value);
            }
        }
        
        /// <summary>
        ///靜態屬性 INSTANCE_CPACITY 的 Accessor
        ///</summary>
        [ShadowingAttribute("INSTANCE_CPACITY")]
        public static int INSTANCE_CPACITY
        {
            get
            {
                // Unboxes the field value, so the cast succeeds only while the field holds an int.
                return ((int)(m_privateType.GetStaticField("INSTANCE_CPACITY")));
            }
        }
        
        /// <summary>
        ///Refresh 的 Accessor
        ///</summary>
        [ShadowingAttribute("Refresh@3")]
        public bool Refresh(global::System.Data.Odbc.OdbcConnection conn, string serverIP, int serverPort)
        {
            // The explicit Type array lets Invoke select the overload with exactly these parameter
            // types, and selection still works when conn or serverIP is null and so carries no
            // runtime type.
            Type[] paramTypes = new Type[3];
            object[] paramValues = new object[3];
            paramTypes[0] = typeof(global::System.Data.Odbc.OdbcConnection);
            paramValues[0] = conn;
            paramTypes[1] = typeof(string);
            paramValues[1] = serverIP;
            paramTypes[2] = typeof(int);
            paramValues[2] = serverPort;
            return ((bool)(m_privateObject.Invoke("Refresh", paramTypes, paramValues)));
        }
        
        /// <summary>
        ///PLink 的 Accessor
        ///</summary>
        [ShadowingAttribute("PLink@4")]
        public void PLink(global::System.Data.DataTable dt, string serverIP, int serverPort, string mreKey)
        {
            // The four types are listed in the same order as the parameters of the PLink@4
            // overload being targeted.
            Type[] paramTypes = new Type[4];
            object[] paramValues = new object[4];
            paramTypes[0] = typeof(global::System.Data.DataTable);
            paramValues[0] = dt;
            paramTypes[1] = typeof(string);
            paramValues[1] = serverIP;
            paramTypes[2] = typeof(int);
            paramValues[2] = serverPort;
            paramTypes[3] = typeof(string);
            paramValues[3] = mreKey;
            // PLink is the only forwarded method here that IForwarder_Accessor does not declare,
            // so tests reach it only through this class.
            m_privateObject.Invoke("PLink", paramTypes, paramValues);
        }
        
        /// <summary>
        ///Start 的 Accessor
        ///</summary>
        [ShadowingAttribute("Start@3")]
        public bool Start(global::System.Data.Odbc.OdbcConnection conn, string serverIP, int serverPort)
        {
            Type[] paramTypes = new Type[3];
            object[] paramValues = new object[3];
            paramTypes[0] = typeof(global::System.Data.Odbc.OdbcConnection);
            paramValues[0] = conn;
            paramTypes[1] = typeof(string);
            paramValues[1] = serverIP;
            paramTypes[2] = typeof(int);
            paramValues[2] = serverPort;
            // The boxed result is unboxed to bool, which throws if the invoked method returns null
            // or a non-bool value.
            return ((bool)(m_privateObject.Invoke("Start", paramTypes, paramValues)));
        }
        
        /// <summary>
        ///Stop 的 Accessor
        ///</summary>
        [ShadowingAttribute("Stop@2")]
        public bool Stop(string serverIP, int serverPort)
        {
            // Only the address and port are passed, so the overload that receives the call is the
            // one taking (string, int).
            Type[] paramTypes = new Type[2];
            object[] paramValues = new object[2];
            paramTypes[0] = typeof(string);
            paramValues[0] = serverIP;
            paramTypes[1] = typeof(int);
            paramValues[1] = serverPort;
            return ((bool)(m_privateObject.Invoke("Stop", paramTypes, paramValues)));
        }
    }
}
