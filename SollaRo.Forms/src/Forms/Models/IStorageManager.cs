/*
 * Platform key-value store of strings, with a separate Init step.
 */
namespace SollaRo.Forms.Models
{
    public interface IStorageManager
    {
        void Init();
        string StringForKey(string key);
        void Save(string key, string value);
    }
}
