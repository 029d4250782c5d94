/*
 * Declares two plain data holders made only of public auto-properties with no logic. String
 * properties start as null and int properties start at zero until a caller sets them. Nothing in
 * this file links the two types or checks their values.
 */
using System;

namespace ExcelRescueChecker2
{
    /// <summary>
    /// Each property is set on its own, so nothing checks that Level, RiskScore and the other
    /// fields agree with each other.
    /// </summary>
    public class DiagnosisResult
    {
        public string Level { get; set; }
        public string Category { get; set; }
        public string Type { get; set; }
        public string Message { get; set; }
        public string Location { get; set; }
        public string CustomerMessage { get; set; }
        public string BusinessImpact { get; set; }
        public string Cause { get; set; }
        public string RepairAction { get; set; }
        public string Advice { get; set; }
        public string Impact { get; set; }
        public string Difficulty { get; set; }
        public string RepairPriority { get; set; }
        public string RepairLevel { get; set; }
        /// <summary>
        /// Any int is accepted here, including negative values, since there is no range check.
        /// </summary>
        public int RiskScore { get; set; }
        public string CustomerTitle { get; set; }
    }

    /// <summary>
    /// The counts and score are plain ints, and nothing here derives them from DiagnosisResult
    /// values.
    /// </summary>
    public class DiagnosisSummary
    {
        public string ExcelVersion { get; set; }
        public string Bitness { get; set; }
        public string OperatingSystem { get; set; }
        public string OverallResult { get; set; }
        public int RiskScore { get; set; }
        public string RiskRank { get; set; }
        public int DangerCount { get; set; }
        public int WarningCount { get; set; }
        public int InfoCount { get; set; }
        public string MainRisk { get; set; }
        public string CustomerMessage { get; set; }
        public string BusinessImpact { get; set; }
        public string MainCause { get; set; }
        public string RecommendedAction { get; set; }
        public string RepairPriority { get; set; }
        public string RepairLevel { get; set; }
        public string RepairDifficulty { get; set; }
        public string Recommendation { get; set; }
        public string ConsultationMessage { get; set; }
        /// <summary>
        /// Held as a string rather than DateTime, so no date format is enforced.
        /// </summary>
        public string DiagnosisDate { get; set; }
        public string FileName { get; set; }
        public string CompletionMessage { get; set; }
    }
}
