using System.Collections.Generic;
using Claunia.PropertyList;

namespace DeviceConnector
{
    /// <summary>
    /// Property-list reading and writing through plist-cil. Read plists come back as
    /// Dictionary&lt;string, object&gt; for dictionaries and List&lt;object&gt; for arrays, nested
    /// too.
    /// </summary>
    public static class PListReadWrite
    {
        public static string writeXml(object value)
        {
            return NSObject.Wrap(value).ToXmlPropertyList();
        }

        /// <summary>
        /// Reads a binary, XML or ASCII plist.
        /// </summary>
        public static object readPlist(byte[] data)
        {
            return ToObject(PropertyListParser.Parse(data));
        }

        private static object ToObject(NSObject plist)
        {
            NSDictionary dictionary = plist as NSDictionary;
            if (dictionary != null)
            {
                Dictionary<string, object> result = new Dictionary<string, object>();
                foreach (KeyValuePair<string, NSObject> entry in dictionary)
                {
                    result.Add(entry.Key, ToObject(entry.Value));
                }
                return result;
            }

            NSArray array = plist as NSArray;
            if (array != null)
            {
                List<object> result = new List<object>();
                foreach (NSObject item in array)
                {
                    result.Add(ToObject(item));
                }
                return result;
            }

            return plist.ToObject();
        }
    }
}
