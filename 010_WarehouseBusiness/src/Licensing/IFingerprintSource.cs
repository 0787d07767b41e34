/*
 * Contract for something that yields a string value and reports whether it is a dongle.
 */
namespace Warehouse.Business.Licensing
{
    public interface IFingerprintSource
    {
        string Value();

        bool IsDongle();
    }
}
