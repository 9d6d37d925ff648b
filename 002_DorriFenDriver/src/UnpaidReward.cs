namespace DorriFen.Driver
{
    /// <summary>
    /// A row of the unpaid rewards list: Index is 1-based; TransalationValue is where the
    /// selection border starts sliding from (it grows by 25 on each selection).
    /// </summary>
    public class UnpaidReward
    {
        public int Index { get; set; }
        public double TransalationValue { get; set; }
    }
}
