/*
 * Data-free message type holding no state at all.
 */
namespace XF_BrileRix.Messages
{
    public class WiFiState
    {
        public WiFiState()
        {
        }
    }
}
