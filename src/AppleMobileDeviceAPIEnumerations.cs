/*
 * Enumerations naming an application operation mode and a property list encoding choice.
 */
using ToolsBag.SysLog;

namespace DeviceConnector
{
   public enum ApplicationMode
   {
       Install,
       Uninstall,
       Backup
   }

   public enum plistType
   {
       Auto,
       Binary,
       Xml
   }
}
