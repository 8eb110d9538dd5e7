/*
 * Debug message sink that platform code, such as DebugLogger, implements.
 */
namespace SollaRo.Forms.Models
{
    public interface IDebugLogger
    {
        void Log(string message);
    }
}
