/*
 * Holds a four-part version number, parses it from dotted text and orders versions part by part.
 * Equality, hashing and the == and != operators all compare the four numbers, and CompareTo orders
 * by Major, then Minor, then Revision, then Build.
 */
using System;
using System.Linq;

namespace MineRia
{
    /// <summary>
    /// Basic Version Info  n.n.n.n
    /// </summary>
    public class VersionInfo : IComparable
    {
        /// <summary>
        /// All four parts have public setters, so a version can change after it is created.
        /// Changing a part while the version is a key in a hashed collection changes its hash code.
        /// </summary>
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Revision { get; set; }
        public int Build { get; set; }

        public VersionInfo()
        {
            Major = 0;
            Minor = 0;
            Revision = 0;
            Build = 0;
        }

        public VersionInfo(int major, int minor, int revision, int build)
        {
            Major = major;
            Minor = minor;
            Revision = revision;
            Build = build;
        }

        /// <summary>
        /// Create vesrio info from string like: "1.2.3.4" 
        /// </summary>
        /// <param name="versionStr"></param>
        /// <returns></returns>
        public static VersionInfo Parse(string versionStr)
        {
            int major = 0;
            int minor = 0;
            int revision = 0;
            int build = 0;
            string[] values = versionStr.Split('.');
            if (values.Count() > 0) Int32.TryParse(values[0], out major);
            if (values.Count() > 1) Int32.TryParse(values[1], out minor);
            if (values.Count() > 2) Int32.TryParse(values[2], out revision);
            if (values.Count() > 3) Int32.TryParse(values[3], out build);

            return new VersionInfo(major, minor, revision, build);
        }

        public override string ToString()
        {
            return string.Format("{0}.{1}.{2}.{3}", Major, Minor, Revision, Build);
        }

        /// <summary>
        /// Compare below object using virtual function
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (Object.ReferenceEquals(this, obj))
            {
                return true;
            }

            // Because of the GetType check, an instance of a derived type never equals a base
            // instance, even when all four numbers match.
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            VersionInfo ver = obj as VersionInfo;
            if (ver == null)
            {
                return false;
            }

            if (this.Major != ver.Major)
            {
                return false;
            }

            if (this.Minor != ver.Minor)
            {
                return false;
            }

            if (this.Revision != ver.Revision)
            {
                return false;
            }

            if (this.Build != ver.Build)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return Major.GetHashCode() ^
                Minor.GetHashCode() ^
                Revision.GetHashCode() ^
                Build.GetHashCode();
        }

        /// <summary>
        /// This is required by IComparable
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            // A null argument sorts before any version.
            if (obj == null)
            {
                return 1;
            }

            VersionInfo ver = obj as VersionInfo;
            if (ver != null)
            {
                int compare = 0;
                compare = Major.CompareTo(ver.Major);
                if (compare != 0)
                {
                    return compare;
                }

                compare = Minor.CompareTo(ver.Minor);
                if (compare != 0)
                {
                    return compare;
                }

                compare = Revision.CompareTo(ver.Revision);
                if (compare != 0)
                {
                    return compare;
                }

                compare = Build.CompareTo(ver.Build);
                if (compare != 0)
                {
                    return compare;
                }

                return 0;
            }

            // Only VersionInfo objects can be compared; any other type throws, so a list mixing
            // types cannot be sorted.
            throw new ArgumentException("Object is not a VersionInfo");
        }

        /// <summary>
        /// Override == operator
        /// </summary>
        /// <param name="ver1"></param>
        /// <param name="ver2"></param>
        /// <returns></returns>
        public static bool operator ==(VersionInfo ver1, VersionInfo ver2)
        {
            // ReferenceEquals also covers the case where both are null. The casts to object in the
            // next check keep this operator from calling itself.
            if (Object.ReferenceEquals(ver1, ver2))
            {
                return true;
            }

            if (((object)ver1 == null) || ((object)ver2 == null))
            {
                return false;
            }

            return ver1.Equals(ver2);
        }

        /// <summary>
        /// Override != operator
        /// </summary>
        /// <param name="ver1"></param>
        /// <param name="ver2"></param>
        /// <returns></returns>
        public static bool operator !=(VersionInfo ver1, VersionInfo ver2)
        {
            return !(ver1 == ver2);
        }
    }
}
