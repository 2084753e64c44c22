/*
 * Declares a contract with a write-only SecurityCode and a read-write ConnectionId.
 */
namespace altaTec.WS
{
    public interface IWSDbOperator
    {
        string SecurityCode { set; }

        int ConnectionId { get; set; }
    }
}
