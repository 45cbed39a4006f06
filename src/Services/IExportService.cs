/*
 * Exports a transmitter, either through ExportAsync or as a PDF document.
 */
using MineTra.Transmitters;
using System.Threading.Tasks;

namespace MineTra.Services
{
    public interface IExportService
    {
        Task ExportAsync(Transmitter transmitter);
        Task ExportAsPdfAsync(Transmitter transmitter);
    }
}
