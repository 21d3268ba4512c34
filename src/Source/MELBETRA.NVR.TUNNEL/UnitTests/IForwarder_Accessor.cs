/*
 * Exposes the IForwarder operations Refresh, Start and Stop to tests through an interface and a
 * reflection-backed implementation. IForwarder_Accessor lists the three signatures.
 * Forwarder_Accessor also implements it, so test code can drive either class through one type.
 * IForwarder_Impl resolves IForwarder once in its static constructor. It then forwards each call,
 * by name and by parameter types, to the object wrapped by AttachShadow.
 */
namespace MELBETRA.NVR.TUNNEL
{
    using System;
    using Microsoft.VisualStudio.TestTools.UnitTesting;
    
    
    /// <summary>
    ///IForwarder_Accessor 的 Accessor 介面。此介面的目的是允許
    ///私有方法從特製單元測試環境存取。
    ///</summary>
    [ShadowingAttribute("MELBETRA.NVR.TUNNEL.IForwarder")]
    public interface IForwarder_Accessor
    {
        /// <summary>
        /// The number after @ in each attribute equals the parameter count: Refresh@3 and Start@3
        /// name three-parameter members and Stop@2 a two-parameter one.
        /// </summary>
        [ShadowingAttribute("Refresh@3")]
        bool Refresh(global::System.Data.Odbc.OdbcConnection conn, string serverIP, int serverPort);
        [ShadowingAttribute("Start@3")]
        bool Start(global::System.Data.Odbc.OdbcConnection conn, string serverIP, int serverPort);
        [ShadowingAttribute("Stop@2")]
        bool Stop(string serverIP, int serverPort);
    }
    
    /// <summary>
    ///IForwarder_Accessor 的 Accessor。這個類別的目的是允許
    ///私有類別和方法從特製的單元測試環境存取。
    ///</summary>
    public class IForwarder_Impl : BaseShadow, IForwarder_Accessor
    {
        
        /// <summary>
        /// This field is separate from the same-named field in Forwarder_Accessor, since static
        /// fields belong to each class; this one holds the IForwarder type.
        /// </summary>
        protected static PrivateType m_privateType;
        
        /// <summary>
        ///IForwarder_Accessor 建構函式的 Accessor。
        ///</summary>
        public IForwarder_Impl(PrivateObject privateObject) : 
                base(privateObject)
        {
        }
        
        /// <summary>
        ///IForwarder_Accessor 靜態建構函式的 Accessor。
        ///</summary>
        static IForwarder_Impl()
        {
            // Resolves the interface type instead of a class, so later member lookups are made
            // against the members IForwarder declares.
            m_privateType = new PrivateType("MELBETRA.NVR.TUNNEL, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null", "MELBETRA.NVR.TUNNEL.IForwarder");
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
        
        public static IForwarder_Impl AttachShadow(object target)
        {
            // Binds lookups to the IForwarder type, so the target should implement IForwarder for
            // the forwarded method names to be found.
            return new IForwarder_Impl(new PrivateObject(target, m_privateType));
        }
        
        /// <summary>
        ///Refresh 的 Accessor
        ///</summary>
        [ShadowingAttribute("Refresh@3")]
        public virtual bool Refresh(global::System.Data.Odbc.OdbcConnection conn, string serverIP, int serverPort)
        {
            // Unlike Forwarder_Accessor, these methods are virtual, so a test subclass can
            // override one call without reaching the wrapped object.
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
        ///Start 的 Accessor
        ///</summary>
        [ShadowingAttribute("Start@3")]
        public virtual bool Start(global::System.Data.Odbc.OdbcConnection conn, string serverIP, int serverPort)
        {
            // Parameter types are passed with the values so that null arguments do not keep Invoke
            // from choosing the overload.
            Type[] paramTypes = new Type[3];
            object[] paramValues = new object[3];
            paramTypes[0] = typeof(global::System.Data.Odbc.OdbcConnection);
            paramValues[0] = conn;
            paramTypes[1] = typeof(string);
            paramValues[1] = serverIP;
            paramTypes[2] = typeof(int);
            paramValues[2] = serverPort;
            return ((bool)(m_privateObject.Invoke("Start", paramTypes, paramValues)));
        }
        
        /// <summary>
        ///Stop 的 Accessor
        ///</summary>
        [ShadowingAttribute("Stop@2")]
        public virtual bool Stop(string serverIP, int serverPort)
        {
            Type[] paramTypes = new Type[2];
            object[] paramValues = new object[2];
            paramTypes[0] = typeof(string);
            paramValues[0] = serverIP;
            paramTypes[1] = typeof(int);
            paramValues[1] = serverPort;
            // The cast to bool throws if the invoked method returns null or a non-bool value.
            return ((bool)(m_privateObject.Invoke("Stop", paramTypes, paramValues)));
        }
    }
}
