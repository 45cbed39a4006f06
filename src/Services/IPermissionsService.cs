/*
 * Ensures Bluetooth LE permissions and reports whether that succeeded.
 */
using System.Threading.Tasks;

namespace MineTra.Services
{
    public interface IPermissionsService
    {
        Task<bool> EnsureBlePermissionsAsync();
    }
}
