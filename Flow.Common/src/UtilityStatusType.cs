/*
 * Describes one kind of agent status from a one-letter id. The constructor fills in a fixed
 * display name, description and image file name for that id.
 */
using System;

namespace Flow.Common
{
    // Utility-status-green
    // Utility-status-red
    public class UtilityStatusType
    {
        private string _id = "";
        private string _name = "";

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string ImageName { get; set; }
        public string Description { get; set; }

        public UtilityStatusType(string id)
        {
            // The match is case-sensitive and only "R" and "G" are accepted. Any other id, such as
            // "r" or null, reaches the default branch and throws an ArgumentException naming the
            // id parameter.
            switch (id)
            {
                case "R":
                    Id = id;
                    Name = "Red status agents";
                    Description = "These agents have failed to run successfully.";
                    ImageName = "red_light.png";
                    break;
                case "G":
                    Id = id;
                    Name = "Green status agents";
                    Description = "These agents are running as expected.";
                    ImageName = "green_light.png";
                    break;
                default:
                    throw new ArgumentException("Invalid id passed in to UtilityStatusType constructor. Should be R or G.","id");
            }
        }

    } // end UtilityStatusType
} // end namespace Flow.Common
