namespace MelviNor.NinjaWorm.Utils
{
    /// <summary>
    /// Sol ve Sağ buton hareketlerini kontrol eden sınıf
    /// </summary>
    public class StrapMoving
    {
        /// <summary>
        /// Enabled is not set here, so it starts false.
        /// </summary>
        public StrapMoving(float force, StrapMovingDirection direction) 
        {
            this.Force = force;
            this.Direction = direction;
        }

        public float Force { get; set; }
        public StrapMovingDirection Direction { get; set; }
        public bool Enabled { get; set; }
    }
}
