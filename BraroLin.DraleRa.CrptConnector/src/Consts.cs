/*
 * Shared constants: the network request timeout in milliseconds and a nomenclature limit.
 */
namespace BraroLin.DraleRa.CrptConnector
{
    internal static class Consts
    {
        internal static readonly int NetworkTimeout = 60_000;
        internal static readonly int IsmpNomenclatureLimit = 15_000;
    }
}
