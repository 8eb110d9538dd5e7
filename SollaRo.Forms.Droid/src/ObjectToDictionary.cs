using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using SollaRo.Forms.Droid;
using SollaRo.Forms.Models;

[assembly: Xamarin.Forms.Dependency(typeof(ObjectToDictionary))]
namespace SollaRo.Forms.Droid
{
    public class ObjectToDictionary : IObjectToDictionary
    {
        /// <summary>
        /// Each public property of the item by name, with its value as text; a null value gives
        /// empty text.
        /// </summary>
        public Dictionary<string, string> GetDictionary(object data)
        {
            var dict = new Dictionary<string, string>();
            foreach (var property in data.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                dict[property.Name] = Convert.ToString(property.GetValue(data), CultureInfo.InvariantCulture);
            }
            return dict;
        }
    }
}
