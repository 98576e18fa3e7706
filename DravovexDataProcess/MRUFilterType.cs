namespace Dravovex.DataProcess
{
    public enum MRUFilterType
    {
        BasedOnExtensions,
        BasedOnDateSpan,
        BasedOnApplication
    }
}
