/*
 * Turns a Module value into an instance of a class from a separate assembly. The mapping gives an
 * assembly simple name and a full type name. The assembly is searched among those already loaded
 * into the current AppDomain, and the type is built through Activator with its parameterless
 * constructor. Each created instance is cached per Module and reused while it is still of the
 * requested type. Lookup or creation failures are logged and yield null.
 */
using _Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace _Combo
{
public class Reflector:Singleton<Reflector>
{
   // 缓存
    private Dictionary<Module, object> moduleCache;
    
    public class ComboSDKModuleBuildInfo {
        public string dllName;
        public string className;
        public ComboSDKModuleBuildInfo(string dllName, string className){
            this.dllName = dllName;
            this.className = className;
        }
    }

    // 模块配置
    private Dictionary<Module, ComboSDKModuleBuildInfo> moduleMapping;
    public Reflector()
    {
        this.moduleCache = new Dictionary<Module, object>();
        moduleMapping = new Dictionary<Module, ComboSDKModuleBuildInfo>{
            [Module.GalnoNor] = new ComboSDKModuleBuildInfo("ComboSDK-GalnoNor", "Valtetix.ComboSDK.Windows.Account.GalnoNor"),
            [Module.ValtetixStore] = new ComboSDKModuleBuildInfo("ComboSDK_ValtetixStore", "Valtetix.ComboSDK.Windows.Store.ValtetixStore"),
            [Module.TapTap] = new ComboSDKModuleBuildInfo("ComboSDK_TapTap", "Valtetix.ComboSDK.Windows.TapTap.TapTap"),
            [Module.Sentry] = new ComboSDKModuleBuildInfo("ComboSDK", "Combo.Core.SentryTracking"),
            [Module.Lenovo] = new ComboSDKModuleBuildInfo("ComboSDK_Lenovo", "Valtetix.ComboSDK.Windows.Lenovo.Lenovo")
        };
    }

    public T CreateModules<T>(Module module) where T : class
    {
       ComboSDKModuleBuildInfo moduleInfo = null;
       string dllName = "";

       string className = "";
       // An unmapped module leaves both names empty; the cache is still checked before the
       // assembly search.
       if (this.moduleMapping.TryGetValue(module, out moduleInfo))
       {
           dllName = moduleInfo.dllName;
           className = moduleInfo.className;
       }
       
         // 尝试从缓存中获取
         if (this.moduleCache.TryGetValue(module, out object cachedInstance) && cachedInstance is T instanceT)
         {
             return instanceT;
         }

         // 获取程序集
         Assembly assembly = AppDomain.CurrentDomain.GetAssemblies()
             .FirstOrDefault(a => a.GetName().Name == dllName);

         if (assembly == null)
         {
             Log.E($"Failed to find assembly: {dllName}");
             return default(T); // 返回 T 的默认值
         }

         try
         {
             // 创建模块实例
             cachedInstance = Activator.CreateInstance(assembly.GetType(className)) as T;
             this.moduleCache[module] = cachedInstance; // 缓存实例
             return (T)cachedInstance; // 返回创建的实例
         }
         catch (Exception ex)
         {
             Log.E($"Failed to create module, message = {ex.Message}");
             return default(T); // 返回 T 的默认值
         }
        
    }
}
}
