/*
 * Registers a bridge for the DeviantArt type, backed by a DeviantArtProcessor that uses the same
 * bridge manager.
 */
namespace telvelio.bridgeservice
{
    class DeviantArtBridge : Bridge
    {
        public DeviantArtBridge(BridgeManager bridgeManager) :
            base(BridgeType.DeviantArt, bridgeManager, new DeviantArtProcessor(bridgeManager))
        {
        }
    }
}
