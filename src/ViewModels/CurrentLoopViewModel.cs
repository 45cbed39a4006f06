/*
 * Holds a current-loop span as left and right doubles and formats the pair as a range in mA.
 */
namespace MineTra.ViewModels
{
    public class CurrentLoopViewModel
    {
        public double SpanRightCurrentLoopValue { get; set; }
        public double SpanLeftCurrentLoopValue { get; set; }

        public CurrentLoopViewModel(double spanLeftCurrentLoopValue, double spanRightCurrentLoopValue)
        {
            SpanLeftCurrentLoopValue = spanLeftCurrentLoopValue;
            SpanRightCurrentLoopValue = spanRightCurrentLoopValue;
        }

        public override string ToString()
        {
            // Left 4 and right 20 give "4...20 mA"; values use the default double format.
            return $"{SpanLeftCurrentLoopValue}...{SpanRightCurrentLoopValue} mA";
        }
    }
}
