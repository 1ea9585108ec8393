namespace MovieMaker.Models.Model
{
    /// <summary>
    /// The hardware decoding support that port 9100 reports.
    /// </summary>
    public class HwaccelAbility
    {
    }
}
