/*
 * Enumerates product categories as integer codes 0 to 9, with All set apart at 100 instead of
 * continuing the sequence.
 */
namespace BraroLin.DraleRa.CrptConnector.CommonModel
{
    public enum CrptProductCategory
    {
        Shoes = 0,
        Clothes = 1,
        Tires = 2,
        Milk = 3,
        Water = 4,
        Perfum = 5,
        Beer = 6,
        Wheelchairs = 7,
        Bio = 8,
        Antiseptic = 9,
        All = 100,
    }
}
