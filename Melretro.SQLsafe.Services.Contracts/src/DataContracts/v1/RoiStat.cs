using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    /// <summary>
    /// Brief information about SQLsafe ROI using data collected from the statistic report
    /// Use this object to render "SQLsafe ROI" gauge panel
    /// </summary>
    [DataContract]
    public class RoiStat
    {
        /// <summary>
        /// Yearly hours saved
        /// </summary>
        [DataMember]
        public int YearlySavings { get; set; }

        /// <summary>
        /// Yearly VS manual operations) %
        /// </summary>
        [DataMember]
        public int YearlyRatio { get; set; }
        
        /// <summary>
        /// Monthly hours saved
        /// </summary>
        [DataMember]
        public int MonthlySavings { get; set; }
        
        /// <summary>
        /// Monthly (VS manual operations) %
        /// </summary>
        [DataMember]
        public int MonthlyRatio { get; set; }
        
        /// <summary>
        /// Daily hours saved
        /// </summary>
        [DataMember]
        public int DailySavings { get; set; }
        
        /// <summary>
        /// Daily (VS manual operations) %
        /// </summary>
        [DataMember]
        public int DailyRatio { get; set; }

        /// <summary>
        /// Hours saved in total
        /// </summary>
        [DataMember]
        public int TotalSavings { get; set; }
        
        /// <summary>
        /// Total (VS manual operations) %
        /// </summary>
        [DataMember]
        public int TotalRatio { get; set; }
        
        /// <summary>
        /// Money savings $
        /// </summary>
        [DataMember]
         public double MoneySavings { get; set; }
    }
}
