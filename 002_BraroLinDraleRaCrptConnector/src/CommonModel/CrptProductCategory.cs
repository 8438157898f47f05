namespace BraroLin.DraleRa.CrptConnector.CommonModel
{
    /// <summary>
    /// All = 100 stands apart from the single categories, which are numbered 0 to 9.
    /// </summary>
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
        // Другие имена тех же товарных групп, под которыми их знает приложение
        Light = Clothes,
        Lp = Clothes,
        Drape = Water,
        PneumaticTyres = Tires,
        Perfumery = Perfum,
        medProductBio = Bio,
        medProductAntiseptic = Antiseptic,
        // Группы каталога, которые приложение ведет под номерами категорий 1, 8, 9, 10
        Cigarette = Shoes,
        FurProducts = Wheelchairs,
        Marked = Bio,
        Bicycle = Antiseptic,
        All = 100,
    }
}
