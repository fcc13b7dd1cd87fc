namespace PrinoLia.Models
{
    /// <summary>
    /// A complete welding result with both welding results and complete welding results
    /// </summary>
    /// <param name="IsValid">If the read of the complete weld resutls has none of the following abnormalities: Weld result read takes longer then 3 seconds, the Function ADO129 needs to be called more then 10 times to get a complete result, the weld result could not be read because it got overwritten</param>
    public record MagCompleteWeldingResult(bool IsValid, WeldingResults WeldingResult, MagAdvancedWeldingResults AdvancedWeldingResults);
}
