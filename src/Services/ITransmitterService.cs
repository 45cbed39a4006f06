/*
 * Catalogue of transmitter metadata, loaded by LoadAsync. It is searched by id, name or product
 * id, or filtered by manufacture id, which can return several entries.
 */
using MineTra.Transmitters;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MineTra.Services
{
    public interface ITransmitterService
    {
        IEnumerable<TransmitterMetadata> Transmitters { get; }

        TransmitterMetadata GetTransmitterById(string id);

        TransmitterMetadata GetTransmitterByName(string name);

        TransmitterMetadata GetTransmitterByProductId(string id);
        
        IEnumerable<TransmitterMetadata> GetTransmittersByManufactureId(string id);

        Task<bool> LoadAsync();
    }
}
