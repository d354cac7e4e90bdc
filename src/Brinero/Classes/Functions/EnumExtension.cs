using System;
using System.Reflection;
using System.ComponentModel;
using System.Collections.Generic;

namespace SELMELIN.Utilities
{

    public static class EnumExtensions
    {
        // This extension method is broken out so you can use a similar pattern with 
        // other MetaData elements in the future. This is your base method for each.
        //gets the 'description' attribute of the field
        public static string GetDescription(this Enum obj)
        {
            string result = obj.ToString();
            MemberInfo[] memInfo = obj.GetType().GetMember(obj.ToString());

            if (memInfo != null  && memInfo.Length > 0){
                object[] attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attrs != null && attrs.Length > 0) result = ((DescriptionAttribute)attrs[0]).Description;
            }
            return result;
        }

        public static Dictionary<string, string> ToDictionary(Enum e) {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            foreach (object el in Enum.GetValues(e.GetType())) {
                // The (int) cast throws for enums with another underlying type. Members sharing a
                // value print the same name, so Add throws on the duplicate key.
                dict.Add(el.ToString(), ((int)el).ToString());
            }
            return dict;
        }

        // Since we use a standard for the enum fields, we can return a simple default
        public static string ToJson(Enum e) {
            string json = "[[properties]]";
            List<string> propertiesList = new List<string>();
            string propsTemplate = "{\"[propName]\":\"[propValue]\"}";
            Dictionary<string, string> dict = ToDictionary(e);

            foreach (KeyValuePair<string, string> el in dict) {
                propertiesList.Add(propsTemplate
                                        .Replace("[propName]", el.Key)
                                        .Replace("[propValue]", el.Value));
            }

            // Replacing the inner "[properties]" keeps the outer brackets, giving an array of
            // one-property objects such as [{"Red":"1"},{"Blue":"2"}].
            json = json.Replace("[properties]", string.Join(",", propertiesList));

            return json;
        }

    }

}
