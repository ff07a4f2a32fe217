using System;

namespace MineRia
{
    /// <summary>
    /// SMPTE TimeCode value with hh:mm:ss.ff
    /// </summary>
    public class TimeCode : ICloneable, IComparable
    {
        private int _hour = 0;
        private int _minute = 0;
        private int _second = 0;
        private int _frame = 0;
        private int _fps = 30;   // 30 frames per second

        /// <summary>
        /// Create TimeCode for specified frame per second
        /// </summary>
        /// <param name="framesPerSecond"></param>
        public TimeCode(double framesPerSecond)
        {
            // Fractional rates are rounded to a whole frame count, so 29.97 becomes 30 and 23.976
            // becomes 24. Every later frame calculation uses the rounded value, and no drop-frame
            // adjustment is made.
            _fps = (int)(Math.Round(framesPerSecond));
        }

        /// <summary>
        /// Copy constructor (Deep copy)
        /// </summary>
        /// <param name="tc"></param>
        public TimeCode(TimeCode tc)
        {
            this._hour = tc.Hour;
            this._minute = tc.Minute;
            this._second = tc.Second;
            this._frame = tc.Frame;
            this._fps = tc.FramesPerSecond;
        }

        /// <summary>
        /// Create TimeCode from value for specified frame per second
        /// </summary>
        /// <param name="framesPerSecond"></param>
        /// <param name="hh"></param>
        /// <param name="mm"></param>
        /// <param name="ss"></param>
        /// <param name="ff"></param>
        public TimeCode(double framesPerSecond, int hh, int mm, int ss, int ff)
        {
            // The fields are stored exactly as given. Nothing limits ff to less than fps or mm and
            // ss to less than 60, and TotalFrames simply adds the parts together.
            _hour = hh;
            _minute = mm;
            _second = ss;
            _frame = ff;
            _fps = (int)(Math.Round(framesPerSecond));
        }

        /// <summary>
        /// Create TimeCode from total frames for specified frame per second
        /// </summary>
        /// <param name="framesPerSecond"></param>
        /// <param name="frames"></param>
        public TimeCode(double framesPerSecond, int frames)
        {
            _fps = (int)(Math.Round(framesPerSecond));
            // The frame rate has to be set before FromFrames runs, because FromFrames divides by
            // it.
            FromFrames(frames);
        }

        /// <summary>
        /// Create TimeCode from timecode string for specified frame per second
        /// </summary>
        /// <param name="framesPerSecond"></param>
        /// <param name="strTimeCode"></param>
        public TimeCode(double framesPerSecond, string strTimeCode)
        {
            _fps = (int)(Math.Round(framesPerSecond));
            // Any part that cannot be parsed counts as zero, so a malformed string still produces
            // a TimeCode and no exception is thrown.
            FromFrames(getFramesFromTimecodeString(strTimeCode));
        }

        /// <summary>
        /// Create TimeCode from a time of day for specified frame per second
        /// </summary>
        /// <param name="framesPerSecond"></param>
        /// <param name="dt"></param>
        public TimeCode(double framesPerSecond, DateTime dt)
        {
            _fps = (int)(Math.Round(framesPerSecond));
            _hour = dt.Hour;
            _minute = dt.Minute;
            _second = dt.Second;
            // Milliseconds are scaled to frames and truncated. For example, 500 ms at 30 fps gives
            // frame 15, and 999 ms gives frame 29.
            _frame = (int)((dt.Millisecond / 1000.0) * FramesPerSecond);
        }

        public TimeCode Clone()
        {
            return new TimeCode(this);
        }

        /// <summary>
        /// Implements ICloneable.Clone()
        /// </summary>
        /// <returns></returns>
        object ICloneable.Clone()
        {
            return (Clone());
        }

        /// <summary>
        /// Compare the object to another TimeCode
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (Object.ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact-type check means an instance of a subclass is never equal to a TimeCode.
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            TimeCode tc = obj as TimeCode;
            if (tc == null)
            {
                return false;
            }

            if (this._hour != tc.Hour)
            {
                return false;
            }

            if (this._minute != tc.Minute)
            {
                return false;
            }

            if (this._second != tc.Second)
            {
                return false;
            }

            if (this._frame != tc.Frame)
            {
                return false;
            }

            // The frame rate takes part in equality, so 00:00:01:00 at 25 fps is not equal to
            // 00:00:01:00 at 30 fps, even though CompareTo would order them by frame count.
            if (this._fps != tc.FramesPerSecond)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compare the object hashcode to another TimeCode hashcode
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Every field that Equals compares also goes into this XOR hash, so equal values
            // always hash alike. Values with swapped fields can still collide.
            return Hour.GetHashCode() ^
                Minute.GetHashCode() ^
                Second.GetHashCode() ^
                Frame.GetHashCode() ^
                FramesPerSecond.GetHashCode();
        }

        /// <summary>
        /// Compare the object to another TimeCode
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }

            TimeCode timeCode = obj as TimeCode;
            if (timeCode != null)
            {
                // Ordering uses only TotalFrames and ignores the frame rate. As a result, one
                // second at 25 fps sorts before 26 frames at 30 fps.
                return TotalFrames.CompareTo(timeCode.TotalFrames);
            }

            throw new ArgumentException("Object is not a TimeCode");
        }

        /// <summary>
        /// Compare the object to another TimeCode
        /// </summary>
        /// <param name="tc1"></param>
        /// <param name="tc2"></param>
        /// <returns></returns>
        public static bool operator ==(TimeCode tc1, TimeCode tc2)
        {
            if (Object.ReferenceEquals(tc1, tc2))
            {
                return true;
            }

            if (((object)tc1 == null) || ((object)tc2 == null))
            {
                return false;
            }

            return tc1.Equals(tc2);
        }

        /// <summary>
        /// Compare the object to another TimeCode
        /// </summary>
        /// <param name="tc1"></param>
        /// <param name="tc2"></param>
        /// <returns></returns>
        public static bool operator !=(TimeCode tc1, TimeCode tc2)
        {
            return !(tc1 == tc2);
        }

        /// <summary>
        /// Add TimeCode object to another TimeCode object
        /// </summary>
        /// <param name="tc1"></param>
        /// <param name="tc2"></param>
        /// <returns></returns>
        public static TimeCode operator +(TimeCode tc1, TimeCode tc2)
        {
            // The result uses tc1's frame rate and adds tc2's frames without converting them.
            // Adding values with different rates therefore mixes the two units.
            return new TimeCode(tc1.FramesPerSecond, tc1.TotalFrames + tc2.TotalFrames);
        }

        /// <summary>
        /// Convert the TimeCode to a time of day
        /// </summary>
        /// <returns>Time of day equivalent to the timecode</returns>
        public DateTime ToDateTime()
        {
            DateTime dt = DateTime.Now;
            // The date part is today's local date. The frame part becomes milliseconds, so frame
            // 15 at 30 fps becomes 500 ms.
            return new DateTime(dt.Year, DateTime.Now.Month, DateTime.Now.Day, Hour, Minute, Second,(int) (((double)Frame / (double)FramesPerSecond) * 1000));
        }

        /// <summary>
        /// Assign TimeCode from the total frame count
        /// </summary>
        /// <param name="frames"></param>
        public void FromFrames(int frames)
        {
            // The input is split into parts by integer division. For example, 108030 frames at 30
            // fps gives 01:00:01:00. A negative total gives negative parts.
            _frame = frames;

            _second = frames/_fps;
            _frame -= (_second * _fps);

            _minute = _second/60;
            _second -= (_minute * 60);

            _hour = _minute/60;
            _minute -= (_hour * 60);
        }

        /// <summary>
        /// Parse a timecode string
        /// </summary>
        /// <param name="strTimeCode"></param>
        /// <returns></returns>
        public static TimeCode Parse(double framesPerSecond, string strTimeCode)
        {
            return new TimeCode(framesPerSecond, strTimeCode);
        }

        /// <summary>
        /// stringize
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Two-digit padding is a minimum width only. An hour of 100 or more prints all its
            // digits, and a negative part prints its sign.
            return string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}", Hour, Minute, Second, Frame);
        }


        #region Properties
        /// <summary>
        /// Hour
        /// </summary>
        public int Hour
        {
            get { return _hour; }
        }

        /// <summary>
        /// Minutes
        /// </summary>
        public int Minute
        {
            get { return _minute; }
        }

        /// <summary>
        /// Seconds
        /// </summary>
        public int Second
        {
            get { return _second; }
        }

        /// <summary>
        /// Frames
        /// </summary>
        public int Frame
        {
            get { return _frame; }
        }

        /// <summary>
        /// Frames per second
        /// </summary>
        public int FramesPerSecond
        {
            get { return _fps; }
        }

        /// <summary>
        /// Get the total frame numbers
        /// </summary>
        public int TotalFrames
        {
            get { return ToFrames(Hour, Minute, Second, Frame); }
        }

		public uint TotalMilliseconds
		{
			get
			{
				long totalFrames = ToFrames(Hour, Minute, Second, Frame);
				return (uint)(totalFrames * 1000 / this._fps);
			}
		}

        #endregion

        #region Implementation
        /// <summary>
        /// Convert the timecode value to total frames
        /// </summary>
        /// <param name="hh"></param>
        /// <param name="mm"></param>
        /// <param name="ss"></param>
        /// <param name="ff"></param>
        /// <returns></returns>
        private int ToFrames(int hh, int mm, int ss, int ff)
        {
            // Example: 01:02:03:04 at 30 fps is (62 * 60 + 3) * 30 + 4, which gives 111694 frames.
            // Overflow is not checked.
            return (hh * 60 + mm) * 60 * _fps + ss * _fps + ff;
        }

        /// <summary>
        /// Parses the timecode string and converts it to total frames
        /// </summary>
        /// <param name="strTimecode"></param>
        /// <returns></returns>
        private int getFramesFromTimecodeString(string strTimecode)
        {
            string[] splitValues = strTimecode.Split(':');
            int totalFrames = 0;
            // Fields are read from right to left, so the last field is always frames. This lets
            // "05:10" mean 5 seconds and 10 frames. Any fields beyond the fourth from the right
            // are ignored.
            for (int i = splitValues.Length - 1, j = 0; i >= 0; j++, i--)
            {
                int intValue = 0;
                Int32.TryParse(splitValues[i].Trim(), out intValue);
                // A field that fails to parse leaves zero, and a negative field is skipped
                // entirely rather than being subtracted.
                if (intValue > 0)
                {
                    switch (j)
                    {
                        case 0:
                            totalFrames += intValue;
                            break;
                        case 1:
                            totalFrames += intValue * _fps;
                            break;
                        case 2:
                            totalFrames += intValue * _fps * 60;
                            break;
                        case 3:
                            totalFrames += intValue * _fps * 3600;
                            break;
                        default:
                            break;
                    }
                }
            }

            return totalFrames;
        }
        #endregion
    }
}
