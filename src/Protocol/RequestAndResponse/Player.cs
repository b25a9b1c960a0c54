/*
 * Bodies for the player calls. A player is created from a caller-chosen UniqueId, and the returned
 * PlayerId is what mint and inventory calls take. PlayerGetIdRequest is filled through its
 * constructor. The inventory lists TokenDTOs whose Props stay untyped.
 */
using System.Collections.Generic;
using Beldezo.Net.Client.Protocol.DTO;

namespace Beldezo.Net.Client.Protocol.RequestAndResponse.Player {
    public class PlayerCreateRequest {
        public string UniqueId { get; set; }
    }

    public class PlayerCreateResponse {
        public string PlayerId { get; set; }
    }

    public class PlayerGetIdRequest {
        public PlayerGetIdRequest(string uniqueId) {
            UniqueId = uniqueId;
        }

        public string UniqueId { get; set; }
    }

    public class PlayerGetIdResponse {
        public string PlayerId { get; set; }
    }

    public class PlayerGetInventoryRequest {
        public string PlayerId { get; set; }
    }

    public class PlayerGetInventoryResponse {
        public List<TokenDTO> Tokens { get; set; }
    }
}
