/*
 * Builds a list of Program objects: taken as given, fetched by id through ProgramDAO, or found by
 * asking program_schedule which program starts at an exact time on a channel. The range overload
 * repeats that lookup at half-hour steps, and ToString joins the collected names.
 */
using System;
using System.Collections.Generic;

namespace Flow.FlowCode
{
    public class ProgramList
    {
        private readonly List<Program> _programList = new List<Program>();
         
        public ProgramList()
        {
        }

        public void AddProgram(Program pIn)
        {
            _programList.Add(pIn);
        }

        public void AddProgram(Int32 ProgramIdIn)
        {
            var pdao = new ProgramDAO();
            var p = pdao.GetProgram(ProgramIdIn);
            _programList.Add(p);
        }
        
        /// <summary>
        /// Adds nothing when no row matches, since LookupProgram then returns 0 and only ids above
        /// 0 are fetched.
        /// </summary>
        public void AddProgram(DateTime StartTimeIn, Int32 ChannelIn)
        {
            Int32 search = LookupProgram(StartTimeIn, ChannelIn);
            if (search > 0)
            {
                var pdao = new ProgramDAO();
                var p = pdao.GetProgram(search);
                _programList.Add(p);
            }
        }

        public void AddProgram(DateTime StartTimeIn, DateTime EndTimeIn, Int32 ChannelIn)
        {
            // Checks from the start up to but not including the end; e.g. 18:00 to 19:00 checks
            // 18:00 and 18:30, so only programs starting on exactly those slots are added.
            for (var time = StartTimeIn; time < EndTimeIn; time = time.AddMinutes(30))
            {
                AddProgram(time, ChannelIn);
            }
        }

        /// <summary>
        /// Matches start exactly, with 0 passed to GetNullableValue as the fallback.
        /// </summary>
        private Int32 LookupProgram(DateTime StartTimeIn, Int32 ChannelIn)
        {
            var queryString = String.Format(@"SELECT programID FROM program_schedule WHERE channelID={0} AND START='{1}';", ChannelIn, Common.QuickDataHelper.MySqlDateConverter(StartTimeIn, true));
            return
                Convert.ToInt32(
                    Common.FlowFunctions.GetNullableValue(
                        Common.QuickDataHelper.GetASingleObjectFromATable(queryString, "programID", null), 0));
        }

        public List<Program> GetProgramList
        {
            get { return _programList; }
        }

        public override string ToString()
        {
            string x = "";
            foreach (Program pr in _programList)
            {
                x += pr.Name + ", ";
            }
            // Cuts the trailing comma and space, e.g. "News, Film, " becomes "News, Film"; an
            // empty list gives the fixed text instead.
            return (x.Length > 0) ? (x.Substring(0, x.Length - 2)) : ("no program found");
        }
    }
}
