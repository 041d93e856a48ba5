/*
 * The sample service's result, which holds a single integer.
 */
namespace QuaviNia.XTime.Company.Samples
{
    public class SampleDto
    {
        public int Value { get; set; }
    }
}
