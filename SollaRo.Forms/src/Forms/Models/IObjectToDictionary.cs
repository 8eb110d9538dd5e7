/*
 * Object-to-string-dictionary conversion, implemented on Android by ObjectToDictionary.
 */
using System.Collections.Generic;

namespace SollaRo.Forms.Models
{
    public interface IObjectToDictionary
    {
        Dictionary<string, string> GetDictionary(object data);
    }
}
