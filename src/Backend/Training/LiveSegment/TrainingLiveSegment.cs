/*
 * Places a live segment on the training route by start and end distance and tells whether a
 * distance lies before, inside or after it. Equality and hashing use only the segment id of Data.
 */
namespace Sydenor.Backend.Training.LiveSegment
{
    using Sydenor.Backend.LiveSegment.Model;
    using UnityEngine;

    public class TrainingLiveSegment
    {
        public LiveSegmentItem Data { get; set; }

        public double StartDistance { get; set; }

        public double EndDistance { get; set; }

        public double Length => this.Data.Length;

        public bool Contains(double distance)
        {
            return this.GetPosition(distance) == 0;
        }

        /// <summary>
        /// <returns>
        /// -1 rider jet nedojel
        /// 0 rider je na segmentu
        /// 1 rider je za segmentem
        /// </returns>
        /// </summary>
        public int GetPosition(double distance)
        {
            // Both bounds count as outside. With start 100 and end 200, a distance of 100 gives
            // -1, 150 gives 0 and 200 gives +1, so Contains is true only strictly between them.
            if (distance <= this.StartDistance)
            {
                return -1;
            }

            if (distance >= this.EndDistance)
            {
                return +1;
            }

            return 0;
        }
        protected bool Equals(TrainingLiveSegment other)
        {
            // Two segments whose Data is null compare equal.
            return Equals(this.Data?.SegmentId, other.Data?.SegmentId);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An instance of a derived type never equals an instance of this type.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((TrainingLiveSegment)obj);
        }

        public override int GetHashCode()
        {
            return this.Data?.SegmentId.GetHashCode() ?? 0;
        }
    }
}
