using System;
using Microsoft.Win32;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// Loads a plug-in that replaces one of the client's forms. A plug-in is named in the user's
    /// registry under Software\weldaVo\Work\10.0\Client\UIPlugins: the value named after the
    /// form's interface (e.g. IFiwFilePickerOpen) holds the plug-in's assembly-qualified type
    /// name, which is made with the caller's arguments. With none named the caller gets null
    /// and builds its own form.
    /// </summary>
    public static class WUIPluginLoader
    {
        private const string PluginsKey = @"Software\weldaVo\Work\10.0\Client\UIPlugins";

        public static T Load<T>(params object[] args) where T : class
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(PluginsKey))
            {
                string typeName = key?.GetValue(typeof(T).Name) as string;
                if (string.IsNullOrEmpty(typeName))
                {
                    return null;
                }

                return (T)Activator.CreateInstance(Type.GetType(typeName, true), args);
            }
        }
    }
}
