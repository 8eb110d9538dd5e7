/*
 * Orientation values, Undefined being the zero default, and a platform query returning one.
 */
namespace SollaRo.Forms.Models
{
    public enum DeviceOrientations
    {
        Undefined,
        Landscape,
        Portrait
    }

    public interface IDeviceOrientation
    {
        DeviceOrientations GetOrientation();
    }
}
