/*
 * Converts between world y and the tongue's y scale: 2 world units equal 616 scale points, the
 * tongue's own world y is subtracted as an offset, and local values are also divided by the
 * player's y scale. Each ToWorld method inverts its partner, and Init must run first because every
 * conversion reads its static state.
 */
namespace GameCore
{
    internal class TongueMath
    {
        private const float ScreenToWorld = 2f;
        private const float TongueFullSizeInScalePoints = 616f;

        private static float tongueWPosY;
        private static float tongueScaleOffset;
        private static float playerScaleY;

        internal static void Init(float posY, float scaleY)
        {
            tongueWPosY = posY;
            tongueScaleOffset = CalculateTongueYOffsetInScalePoints(tongueWPosY);
            playerScaleY = scaleY;
        }
        internal static float CalculateTongueYOffsetInScalePoints(float tongueWorldPosition)
        {
            return tongueWorldPosition / ScreenToWorld * TongueFullSizeInScalePoints;
        }

        /// <summary>
        /// Example with the tongue at y = -1 (offset -308) and player scale 2: worldY 0 gives 308
        /// points, 154 local; TongueLocalScaleToWorldY(154) returns (308 - 308) / 616 * 2 = 0.
        /// </summary>
        internal static float WorldYToTongueScale(float worldY)
        {
            return ((worldY / ScreenToWorld * TongueFullSizeInScalePoints) - tongueScaleOffset);
        }

        internal static float WorldYToTongueLocalScale(float worldY)
        {
            return WorldYToTongueScale(worldY) / playerScaleY;
        }

        internal static float TongueScaleToWorldY(float tongueScale)
        {
            return (tongueScale + tongueScaleOffset) / TongueFullSizeInScalePoints * ScreenToWorld;
        }

        internal static float TongueLocalScaleToWorldY(float tongueScale)
        {
            return TongueScaleToWorldY(tongueScale * playerScaleY);
        }
    }
}
