namespace Common.BramedorCalculation
{
    /// <summary>
    /// 同 Common.NewareCalculation.CalRange
    /// </summary>
    public class CalRange : NewareCalculation.CalRange
    {
    }
}
