/*
 * Records user preference values as analytics properties. Each value goes under the key
 * "UserData/" plus its path, and only when that path exists in PreferenceMgr.UserData. The nested
 * builder adds boolean, double and integer readers. Its generic base adds enum values prefixed
 * with their type name.
 */
using Calnoza.Utils;
using Calnoza.Utils.IO;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using System;
using System.Linq;
using System.ComponentModel;
using System.Runtime.Versioning;
using System.Windows.Forms;
using SHOTPlus.Utils;
using Galmevo.SHOTPlusUG.Properties;
using Calnoza.WinForms;
using DevExpress.XtraPrinting;

namespace Galmevo.SHOTPlusUG
{
    public partial class SPUGMainForm : XtraForm, ISynchronizeInvoke, INotifyObserver
    {
        /// <summary>
        /// Binding TClass to Enum lets the inherited AddEnum accept any enum type, because TEnum
        /// must be a struct that derives from Enum.
        /// </summary>
        private class SettingsAnalyticsDataBuilder : SettingsAnalyticsDataBuilderBase<Enum>
        {
            public void AddUserDataBool(params string[] path)
            {
                // Path parts are joined with "/", so ("Display", "Grid") becomes "Display/Grid"
                // and is recorded under "UserData/Display/Grid".
                var key = string.Join("/", path);
                // An empty key or a path absent from the preferences adds no property.
                if (!string.IsNullOrEmpty(key) && PreferenceMgr.UserData.DoesPathExist(key))
                {
                    Properties.Add("UserData/" + key, PreferenceMgr.UserData.asBool(key).ToString());
                }
            }

            public void AddUserDataDouble(params string[] path)
            {
                var key = string.Join("/", path);
                if (!string.IsNullOrEmpty(key) && PreferenceMgr.UserData.DoesPathExist(key))
                {
                    Properties.Add("UserData/" + key, PreferenceMgr.UserData.asDouble(key).ToString());
                }
            }

            public void AddUserDataInteger(params string[] path)
            {
                var key = string.Join("/", path);
                if (!string.IsNullOrEmpty(key) && PreferenceMgr.UserData.DoesPathExist(key))
                {
                    Properties.Add("UserData/" + key, PreferenceMgr.UserData.asInteger(key).ToString());
                }
            }
        }

        private abstract class SettingsAnalyticsDataBuilderBase<TClass> : AnalyticsDataBuilder where TClass : class
        {
            public void AddEnum<TEnum>(params string[] path) where TEnum : struct, TClass
            {
                var key = string.Join("/", path);
                if (!string.IsNullOrEmpty(key) && PreferenceMgr.UserData.DoesPathExist(key))
                {
                    var enumType = typeof(TEnum);
                    // The value is stored as the enum type name, a dot, then the text of what
                    // asEnum returns.
                    Properties.Add("UserData/" + key, enumType.Name + "." + PreferenceMgr.UserData.asEnum(key, enumType));
                }
            }
        }
    }
}
