/*
 * Holds the data for one printed marking report: three header strings (Inn, MarkingDate,
 * ExpireDate) and one sticker list for each of ten product groups. Each typed constructor copies
 * the header strings and stores the caller's list in the property that matches its element type,
 * leaving the other nine lists null. The constructor with the optional flag builds a fixed sample
 * instead. The sample fills the shoes, clothes, tires and milk lists with literal stickers, then
 * calls SetWorkingMode and SetMarkNomenclatureAsRemains on every sticker in each of those lists.
 * No constructor fills all ten lists, so code that reads the model has to expect null lists.
 */
using System.Collections.Generic;

namespace BraroLin.DraleRa.EvtaNix.Model.Print
{
    /// <summary>
    /// The class has no access modifier, so it is internal to its assembly. Every property has a
    /// public setter, so callers can replace any header value or list after construction without
    /// going through a constructor.
    /// </summary>
    class MarkingReportModel
    {
        /// <summary>
        /// Set from the inn argument by the typed constructors, or to a literal in the sample. It
        /// is kept as a string, and nothing in this class checks its length or contents.
        /// </summary>
        public string Inn { get; set; }
        /// <summary>
        /// Kept as text rather than DateTime, so whatever format the caller passes is stored
        /// unchanged. Nothing in this class parses or validates it.
        /// </summary>
        public string MarkingDate { get; set; }
        /// <summary>
        /// Handled like MarkingDate by the typed constructors. The sample constructor never assigns
        /// it, so it is null in the sample.
        /// </summary>
        public string ExpireDate { get; set; }
        /// <summary>
        /// Filled by the shoes constructor or by the sample, and null in every other case. The
        /// constructor stores the caller's list object itself rather than a copy.
        /// </summary>
        public List<MarkingStickerShoes> ShoesStickers { get; set; }
        /// <summary>
        /// Filled by the clothes constructor or by the sample, which puts four stickers in it.
        /// </summary>
        public List<MarkingStickerClothes> ClothesStickers { get; set; }
        /// <summary>
        /// Filled by the tires constructor or by the sample, which puts ten stickers in it.
        /// </summary>
        public List<MarkingStickerTires> TiresStickers { get; set; }
        /// <summary>
        /// Filled by the milk constructor or by the sample. It is the only sample group whose
        /// stickers get false from SetMarkNomenclatureAsRemains.
        /// </summary>
        public List<MarkingStickerMilk> MilkStickers { get; set; }
        /// <summary>
        /// This list and the five declared below it are set only through their matching typed
        /// constructor. The sample constructor leaves all six null.
        /// </summary>
        public List<MarkingStickerWater> WaterStickers { get; set; }
        public List<MarkingStickerPerfum> PerfumStickers { get; set; }
        public List<MarkingStickerBeer> BeerStickers { get; set; }
        public List<MarkingStickerWheelchairs> WheelchairsStickers { get; set; }
        public List<MarkingStickerBio> BioStickers { get; set; }
        public List<MarkingStickerAntiseptic> AntisepticStickers { get; set; }
        /// <summary>
        /// With isTest false, which is the default, the body does nothing: new MarkingReportModel()
        /// returns an instance whose three header strings and ten lists are all null. With isTest
        /// true it builds the sample data below.
        /// </summary>
        public MarkingReportModel(bool isTest = false)
        {
            // All sample assignments are inside this branch. There is no else branch, so no
            // property gets a default value when the flag is off.
            if (isTest)
            {
                // The sample header values are fixed literals. Nothing in this class parses them.
                Inn = "1234567890";
                // Set without a matching ExpireDate, so the sample carries a marking date and a
                // null expiry.
                MarkingDate = "15.06.20";
                ShoesStickers = new List<MarkingStickerShoes>()
                {
                    new MarkingStickerShoes() { MarkingCode = "010290000000817021sCYkbX+dUUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL3bdA07pBFo9k8A==",
                        Gtin = "02900000008170", SerialNumber = "sCYkbX+dUUI*T", Barcode = "2900000008170", ManufacturerModel = "GX-34", ManufacturerCountry = "Произведен в РФ!",
                        TopPartMaterial ="TopPartMaterial1", ShoesLiningMaterial ="ShoeLiningMaterial1",SoleMaterial="SoleMaterial1", Color="Зеленый", Size ="30", ProductName = "Туфли новые", ConsumerGender = ".Мужская"},
                    new MarkingStickerShoes() { MarkingCode = "010290000000817021sAbcdX+dUUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL3bdA07pBFo9k8A==",
                        Gtin = "02900000008170", SerialNumber = "sAbcdX+dUUI*T", Barcode = "2900000008170", ManufacturerModel = "GX-35", ManufacturerCountry = "Россия",
                        TopPartMaterial ="TopPartMaterial2", ShoesLiningMaterial ="ShoeLiningMaterial2",SoleMaterial="SoleMaterial2", Color="Синий", Size ="35", ProductName="Кроссовки", ConsumerGender = "мужская"},
                    new MarkingStickerShoes() { MarkingCode = "010290000000816821sZZZbX+dUUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL3bdA07pBFo9k8A==",
                        Gtin = "02900000008168", SerialNumber = "sZZZbX+dUUI*T",Barcode = "2900000008168", ManufacturerModel = "GX-36", ManufacturerCountry = "Россия", 
                        TopPartMaterial ="TopPartMaterial4", ShoesLiningMaterial ="ShoeLiningMaterial3",SoleMaterial="SoleMaterial3", Color="Красный", Size ="33", ProductName="Туфельки", ConsumerGender = "женская"},
                    new MarkingStickerShoes() { MarkingCode = "010290000000816821sagdjd+=UUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL3bdA07pBFo9k8A==",
                        Gtin = "02900000008168", SerialNumber = "sagdjd+=UUI*T", Barcode = "2900000008168", ManufacturerModel = "GX-36", ManufacturerCountry = "Россия",
                        TopPartMaterial ="TopPartMaterial4", ShoesLiningMaterial ="ShoeLiningMaterial3",SoleMaterial="SoleMaterial3", Color="Красный", Size ="33", ProductName="Туфельки маленькие", ConsumerGender = "жен"},
                    new MarkingStickerShoes() { MarkingCode = "010290000000816821sGGdjd+=UUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL3bdA07pBFo9k8A==",
                        Gtin = "02900000008168", SerialNumber = "sGGdjd+=UUI*T", Barcode = "2900000008168",ManufacturerModel = "Рабочие", ManufacturerCountry = "СССР",
                        TopPartMaterial ="TopPartMaterial4", ShoesLiningMaterial ="ShoeLiningMaterial3",SoleMaterial="SoleMaterial3", Color="Красный", Size ="45", ProductName="Сапоги", ConsumerGender = "мужские"},

                    //Лишние и предыдущие КМ
                    new MarkingStickerShoes() { MarkingCode = "010290000000817021sCYkbX+dUUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL3bru385BFo9k8A==",
                        SerialNumber = "1234567890123"},
                    new MarkingStickerShoes() { MarkingCode = "6Code", SerialNumber = "1234567890123"},
                    new MarkingStickerShoes() { MarkingCode = "010290000000817021sCYkbX+dUUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL345frgpBFo9k8A==",
                        SerialNumber = "1234567890123"},
                    new MarkingStickerShoes() { MarkingCode = "8Code", SerialNumber = "1234567890123"},
                    new MarkingStickerShoes() { MarkingCode = "010290000000817021sCYkbX+dUUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL3bdA0123456k8A==",
                        SerialNumber = "1234567890123"},
                    new MarkingStickerShoes() { MarkingCode = "10Code", SerialNumber = "1234567890123"}
                };
                // Runs only after the whole list exists, so every one of the eleven stickers, the
                // partial ones included, gets Mode.ClientNomenclature. A sticker added to the list
                // after this line would not get the call.
                ShoesStickers.ForEach(s => s.SetWorkingMode(Mode.ClientNomenclature));
                // A second pass over the same eleven stickers, passing true to each. The sample
                // applies the same two passes in the same order, mode first and then flag, to
                // every group it fills.
                ShoesStickers.ForEach(s => s.SetMarkNomenclatureAsRemains(true));


                // Clothes are built with separate Add calls rather than a collection initializer.
                // The result is the same: four stickers in insertion order.
                ClothesStickers = new List<MarkingStickerClothes>();
                // First clothes sticker. Every property is set; MaterialKind is an empty string
                // rather than left unset.
                ClothesStickers.Add(new MarkingStickerClothes()
                {
                    MarkingCode = "010290000000817521sCYkbX+dUUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL3bdA07pBFo9k8A==",
                    Gtin = "02900000008175",
                    SerialNumber = "sCYkbX+dUUI*T",
                    ProductName = "Кожаная куртка",
                    Size = "46",
                    Color = "Чёрная",
                    ConsumerGender = "Мужская",
                    ManufacturerCountry = "Россия",
                    ProductKind = "Текстиль",
                    RawMaterialComposition = "Кожа 90%, ткань 10%",
                    MaterialKind = "",
                    AgeCategory = "Взрослый",
                    ProductModel = "GTX=15",
                    StandardNumber = "ТР ТС 017/2011 \"О безопасности продукции легкой промышленности\""
                });
                // Shares the Gtin of the first clothes sticker but has its own MarkingCode and
                // SerialNumber, so the sample holds more than one sticker per Gtin.
                ClothesStickers.Add(new MarkingStickerClothes()
                {
                    MarkingCode = "010290000000817521dCYkbX+dUUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL3bdA07pBFo9k8A==",
                    Gtin = "02900000008175",
                    SerialNumber = "dCYkbX+dUUI*T",
                    ProductName = "Наименование1",
                    Size = "10",
                    Color = "Красный",
                    ConsumerGender = "Мужской",
                    ManufacturerCountry = "Россия",
                    ProductKind = "Вид изделия 1",
                    RawMaterialComposition = "10%",
                    MaterialKind = "Лён",
                    AgeCategory = "Дети",
                    ProductModel = "Модель 10",
                    StandardNumber = "ТР ТС 017/2011 \"О безопасности продукции легкой промышленности\""
                });
                // Third sticker with the same Gtin again. Its StandardNumber is a short literal,
                // unlike the longer text in the first two.
                ClothesStickers.Add(new MarkingStickerClothes()
                {
                    MarkingCode = "010290000000817521xCYkbX+dUUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL3bdA07pBFo9k8A==",
                    Gtin = "02900000008175",
                    SerialNumber = "xCYkbX+dUUI*T",
                    ProductName = "Наименование2",
                    Size = "20",
                    Color = "Зелёный",
                    ConsumerGender = "Женский",
                    ManufacturerCountry = "Китай",
                    ProductKind = "Вид изделия 2",
                    RawMaterialComposition = "Кожа 100%",
                    MaterialKind = "Хлопок",
                    AgeCategory = "Взрослые",
                    ProductModel = "Модель 20",
                    StandardNumber = "ГОСТ 20"
                });
                // Every property is set to an empty string rather than null, so code that reads
                // this sticker gets empty text from each field, not null.
                ClothesStickers.Add(new MarkingStickerClothes() {MarkingCode = "", Gtin = "", SerialNumber = "", ProductName = "", Size = "", Color = "", ConsumerGender = "", ManufacturerCountry = "", ProductKind = "", RawMaterialComposition = "", MaterialKind = "", AgeCategory = "", ProductModel = "", StandardNumber = ""});
                // The same mode pass as for shoes, covering all four clothes stickers, the empty
                // one included.
                ClothesStickers.ForEach(s => s.SetWorkingMode(Mode.ClientNomenclature));
                // Passes true to all four clothes stickers, matching the shoes and tires groups.
                ClothesStickers.ForEach(s => s.SetMarkNomenclatureAsRemains(true));

                // The tires sample holds ten stickers: six with full details, then four partial
                // ones after the separating comment.
                TiresStickers = new List<MarkingStickerTires>();
                // Across the six full tire stickers, only ProductName, Brand, ProductModel and the
                // three code fields vary. TireWidth, TireHeightWidthRatio, RimDiameter,
                // TireLoadIndex, SpeedCategory, Seasonality, FrameSealingType, both Tnvad codes
                // and both ProductId fields repeat the same literals in all six. This first
                // entry's MarkingCode, Gtin and SerialNumber match the first shoes sticker.
                TiresStickers.Add(new MarkingStickerTires()
                {
                    MarkingCode = "010290000000817021sCYkbX+dUUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL3bdA07pBFo9k8A==",
                    Gtin = "02900000008170",
                    SerialNumber =  "sCYkbX+dUUI*T",
                    ManufacturerCountry = "Произведен в РФ!",
                    ProductName = "Шины MICHELIN X-ICE NORTH 4 185/65 R15 92T XL",
                    Brand = "MICHELIN",
                    ProductModel = "X-ICE NORTH 4",
                    Tnvad2Code = "40",
                    Tnvad4Code = "4011",
                    TireWidth = "185",
                    TireHeightWidthRatio = "65",
                    FrameConstructionType = "R",
                    RimDiameter = "15",
                    TireLoadIndex = "92",
                    SpeedCategory = "T",
                    Seasonality = "M+S",
                    FrameSealingType = "Tubeless",
                    ProductIdOwner = "990827",
                    ProductIdVendor = "990827"
                });
                // Its MarkingCode, Gtin and SerialNumber are the same literals as the second shoes
                // sticker. The first five full stickers of shoes, tires and milk all use the same
                // five code, Gtin and serial triples in the same order.
                TiresStickers.Add(new MarkingStickerTires()
                {
                    MarkingCode = "010290000000817021sAbcdX+dUUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL3bdA07pBFo9k8A==",
                    Gtin = "02900000008170",
                    SerialNumber = "sAbcdX+dUUI*T",
                    ManufacturerCountry = "Произведен в РФ!",
                    ProductName = "Летние шины Michelin Primacy 3 XL 195/50 R16 88V",
                    Brand = "MICHELIN",
                    ProductModel = "Primacy 3 XL",
                    Tnvad2Code = "40",
                    Tnvad4Code = "4011",
                    TireWidth = "185",
                    TireHeightWidthRatio = "65",
                    FrameConstructionType = "R",
                    RimDiameter = "15",
                    TireLoadIndex = "92",
                    SpeedCategory = "T",
                    Seasonality = "M+S",
                    FrameSealingType = "Tubeless",
                    ProductIdOwner = "990827",
                    ProductIdVendor = "990827"
                });
                // From this entry on, the full tire stickers repeat the same GOODYEAR product
                // fields. Among these four, only the code and serial values differ.
                TiresStickers.Add(new MarkingStickerTires()
                {
                    MarkingCode = "010290000000816821sZZZbX+dUUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL3bdA07pBFo9k8A==",
                    Gtin = "02900000008168",
                    SerialNumber = "sZZZbX+dUUI*T",
                    ManufacturerCountry = "Произведен в РФ!",
                    ProductName = "Шины GOODYEAR ULTRAGRIP 600 185/65 R14 86T",
                    Brand = "GOODYEAR",
                    ProductModel = "ULTRAGRIP 600",
                    Tnvad2Code = "40",
                    Tnvad4Code = "4011",
                    TireWidth = "185",
                    TireHeightWidthRatio = "65",
                    FrameConstructionType = "R",
                    RimDiameter = "15",
                    TireLoadIndex = "92",
                    SpeedCategory = "T",
                    Seasonality = "M+S",
                    FrameSealingType = "Tubeless",
                    ProductIdOwner = "990827",
                    ProductIdVendor = "990827"
                });
                // Same product fields as the entry above, with the fourth shared code and serial
                // pair.
                TiresStickers.Add(new MarkingStickerTires()
                {
                    MarkingCode = "010290000000816821sagdjd+=UUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL3bdA07pBFo9k8A==",
                    Gtin = "02900000008168",
                    SerialNumber = "sagdjd+=UUI*T",
                    ManufacturerCountry = "Произведен в РФ!",
                    ProductName = "Шины GOODYEAR ULTRAGRIP 600 185/65 R14 86T",
                    Brand = "GOODYEAR",
                    ProductModel = "ULTRAGRIP 600",
                    Tnvad2Code = "40",
                    Tnvad4Code = "4011",
                    TireWidth = "185",
                    TireHeightWidthRatio = "65",
                    FrameConstructionType = "R",
                    RimDiameter = "15",
                    TireLoadIndex = "92",
                    SpeedCategory = "T",
                    Seasonality = "M+S",
                    FrameSealingType = "Tubeless",
                    ProductIdOwner = "990827",
                    ProductIdVendor = "990827"
                });
                // Uses the fifth shared code and serial pair, the same one as the fifth shoes
                // sticker.
                TiresStickers.Add(new MarkingStickerTires()
                {
                    MarkingCode = "010290000000816821sGGdjd+=UUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL3bdA07pBFo9k8A==",
                    Gtin = "02900000008168",
                    SerialNumber = "sGGdjd+=UUI*T",
                    ManufacturerCountry = "Произведен в РФ!",
                    ProductName = "Шины GOODYEAR ULTRAGRIP 600 185/65 R14 86T",
                    Brand = "GOODYEAR",
                    ProductModel = "ULTRAGRIP 600",
                    Tnvad2Code = "40",
                    Tnvad4Code = "4011",
                    TireWidth = "185",
                    TireHeightWidthRatio = "65",
                    FrameConstructionType = "R",
                    RimDiameter = "15",
                    TireLoadIndex = "92",
                    SpeedCategory = "T",
                    Seasonality = "M+S",
                    FrameSealingType = "Tubeless",
                    ProductIdOwner = "990827",
                    ProductIdVendor = "990827"
                });
                // Equal field for field to the sticker above it, so the list holds two identical
                // entries in a row.
                TiresStickers.Add(new MarkingStickerTires()
                {
                    MarkingCode = "010290000000816821sGGdjd+=UUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL3bdA07pBFo9k8A==",
                    Gtin = "02900000008168",
                    SerialNumber = "sGGdjd+=UUI*T",
                    ManufacturerCountry = "Произведен в РФ!",
                    ProductName = "Шины GOODYEAR ULTRAGRIP 600 185/65 R14 86T",
                    Brand = "GOODYEAR",
                    ProductModel = "ULTRAGRIP 600",
                    Tnvad2Code = "40",
                    Tnvad4Code = "4011",
                    TireWidth = "185",
                    TireHeightWidthRatio = "65",
                    FrameConstructionType = "R",
                    RimDiameter = "15",
                    TireLoadIndex = "92",
                    SpeedCategory = "T",
                    Seasonality = "M+S",
                    FrameSealingType = "Tubeless",
                    ProductIdOwner = "990827",
                    ProductIdVendor = "990827"
                });

                //Лишние и предыдущие КМ
                TiresStickers.Add(new MarkingStickerTires()
                {
                    MarkingCode = "010290000000817021sCYkbX+dUUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL345frgpBFo9k8A==",
                    SerialNumber = "1234567890123"
                });
                // Partial entry with a short literal code. Like the other three partial tires, it
                // shares SerialNumber with them and sets no Gtin.
                TiresStickers.Add(new MarkingStickerTires() { MarkingCode = "8Code", SerialNumber = "1234567890123" });
                // Partial entry with a long code and the shared SerialNumber. Every property other
                // than these two is left unassigned here.
                TiresStickers.Add(new MarkingStickerTires()
                {
                    MarkingCode = "010290000000817021sCYkbX+dUUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL3bdA0123456k8A==",
                    SerialNumber = "1234567890123"
                });
                // Last partial tire sticker. It is the tenth element, so the two passes that
                // follow cover it too.
                TiresStickers.Add(new MarkingStickerTires() { MarkingCode = "10Code", SerialNumber = "1234567890123" });
                // Same mode pass, applied to all ten tire stickers.
                TiresStickers.ForEach(s => s.SetWorkingMode(Mode.ClientNomenclature));
                // Passes true to all ten tire stickers, as for shoes and clothes.
                TiresStickers.ForEach(s => s.SetMarkNomenclatureAsRemains(true));

                // The milk sample holds eleven stickers, and every one sets all the fields shown.
                // Unlike shoes and tires, it has no partial entries and no separating comment.
                MilkStickers = new List<MarkingStickerMilk>();
                // The first five milk stickers reuse, in order, the same five MarkingCode, Gtin
                // and SerialNumber triples as the first five shoes and tires stickers.
                MilkStickers.Add(new MarkingStickerMilk()
                {
                    MarkingCode = "010290000000817021sCYkbX+dUUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL3bdA07pBFo9k8A==",
                    Gtin = "02900000008170",
                    SerialNumber =  "sCYkbX+dUUI*T",
                    ManufacturerCountry = "Произведен в РФ!",
                    ProductName = "Молоко1",
                    BabyFoodProduct = "No",
                    Brand = "Brand1",
                    Cis = "Cis1",
                    FatContent = "1%",
                    Header = "Header1",
                    MilkProductType = "MilkProductType1",
                    RawOrigin = "RawOrigin1",
                    Structure = "Structure1",
                    TnVedCode = "TnVedCode11",
                    TnVedCode10 = "TnVedCode101",
                    VetisId = "VetisId1",
                    VolumeWeight = "VolumeWeight1"
                });
                // Second shared triple. Its text fields end in 2, for example Brand2, Cis2 and
                // Header2.
                MilkStickers.Add(new MarkingStickerMilk()
                {
                    MarkingCode = "010290000000817021sAbcdX+dUUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL3bdA07pBFo9k8A==",
                    Gtin = "02900000008170",
                    SerialNumber = "sAbcdX+dUUI*T",
                    ManufacturerCountry = "Произведен в РФ!",
                    ProductName = "Молоко2",
                    BabyFoodProduct = "No2",
                    Brand = "Brand2",
                    Cis = "Cis2",
                    FatContent = "2%",
                    Header = "Header2",
                    MilkProductType = "MilkProductType2",
                    RawOrigin = "RawOrigin2",
                    Structure = "Structure2",
                    TnVedCode = "TnVedCode2",
                    TnVedCode10 = "TnVedCode102",
                    VetisId = "VetisId2",
                    VolumeWeight = "VolumeWeight2"
                });
                // Third shared triple, with text fields ending in 3.
                MilkStickers.Add(new MarkingStickerMilk()
                {
                    MarkingCode = "010290000000816821sZZZbX+dUUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL3bdA07pBFo9k8A==",
                    Gtin = "02900000008168",
                    SerialNumber = "sZZZbX+dUUI*T",
                    ManufacturerCountry = "Произведен в РФ!",
                    ProductName = "Молоко3",
                    BabyFoodProduct = "No3",
                    Brand = "Brand3",
                    Cis = "Cis3",
                    FatContent = "3%",
                    Header = "Header3",
                    MilkProductType = "MilkProductType3",
                    RawOrigin = "RawOrigin3",
                    Structure = "Structure3",
                    TnVedCode = "TnVedCode3",
                    TnVedCode10 = "TnVedCode103",
                    VetisId = "VetisId3",
                    VolumeWeight = "VolumeWeight3"
                });
                // Fourth shared triple, with text fields ending in 4.
                MilkStickers.Add(new MarkingStickerMilk()
                {
                    MarkingCode = "010290000000816821sagdjd+=UUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL3bdA07pBFo9k8A==",
                    Gtin = "02900000008168",
                    SerialNumber = "sagdjd+=UUI*T",
                    ManufacturerCountry = "Произведен в РФ!",
                    ProductName = "Молоко4",
                    BabyFoodProduct = "No4",
                    Brand = "Brand4",
                    Cis = "Cis4",
                    FatContent = "4%",
                    Header = "Header4",
                    MilkProductType = "MilkProductType4",
                    RawOrigin = "RawOrigin4",
                    Structure = "Structure4",
                    TnVedCode = "TnVedCode4",
                    TnVedCode10 = "TnVedCode104",
                    VetisId = "VetisId4",
                    VolumeWeight = "VolumeWeight4"
                });
                // Fifth shared triple. The next two entries repeat it exactly.
                MilkStickers.Add(new MarkingStickerMilk()
                {
                    MarkingCode = "010290000000816821sGGdjd+=UUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL3bdA07pBFo9k8A==",
                    Gtin = "02900000008168",
                    SerialNumber = "sGGdjd+=UUI*T",
                    ManufacturerCountry = "Произведен в РФ!",
                    ProductName = "Молоко5",
                    BabyFoodProduct = "No5",
                    Brand = "Brand5",
                    Cis = "Cis5",
                    FatContent = "5%",
                    Header = "Header5",
                    MilkProductType = "MilkProductType5",
                    RawOrigin = "RawOrigin5",
                    Structure = "Structure5",
                    TnVedCode = "TnVedCode5",
                    TnVedCode10 = "TnVedCode105",
                    VetisId = "VetisId5",
                    VolumeWeight = "VolumeWeight5"
                });
                // Same MarkingCode, Gtin and SerialNumber as the entry above. Only the numbered
                // text fields differ, so the code triple alone does not tell the three entries
                // apart.
                MilkStickers.Add(new MarkingStickerMilk()
                {
                    MarkingCode = "010290000000816821sGGdjd+=UUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL3bdA07pBFo9k8A==",
                    Gtin = "02900000008168",
                    SerialNumber = "sGGdjd+=UUI*T",
                    ManufacturerCountry = "Произведен в РФ!",
                    ProductName = "Молоко6",
                    BabyFoodProduct = "No6",
                    Brand = "Brand6",
                    Cis = "Cis6",
                    FatContent = "6%",
                    Header = "Header6",
                    MilkProductType = "MilkProductType6",
                    RawOrigin = "RawOrigin6",
                    Structure = "Structure6",
                    TnVedCode = "TnVedCode6",
                    TnVedCode10 = "TnVedCode106",
                    VetisId = "VetisId6",
                    VolumeWeight = "VolumeWeight6"
                });
                // Third entry in a row with the fifth triple. The text fields end in 7.
                MilkStickers.Add(new MarkingStickerMilk()
                {
                    MarkingCode = "010290000000816821sGGdjd+=UUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL3bdA07pBFo9k8A==",
                    Gtin = "02900000008168",
                    SerialNumber = "sGGdjd+=UUI*T",
                    ManufacturerCountry = "Произведен в РФ!",
                    ProductName = "Молоко7",
                    BabyFoodProduct = "No7",
                    Brand = "Brand7",
                    Cis = "Cis7",
                    FatContent = "7%",
                    Header = "Header7",
                    MilkProductType = "MilkProductType7",
                    RawOrigin = "RawOrigin7",
                    Structure = "Structure7",
                    TnVedCode = "TnVedCode7",
                    TnVedCode10 = "TnVedCode107",
                    VetisId = "VetisId7",
                    VolumeWeight = "VolumeWeight7"
                });
                // Entries eight to eleven all share one MarkingCode, the same literal as the first
                // partial tire sticker and the third partial shoes sticker. They pair it with the
                // Gtin of the first milk entry and the SerialNumber of the fifth.
                MilkStickers.Add(new MarkingStickerMilk()
                {
                    MarkingCode = "010290000000817021sCYkbX+dUUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL345frgpBFo9k8A==",
                    Gtin = "02900000008170",
                    SerialNumber = "sGGdjd+=UUI*T",
                    ManufacturerCountry = "Произведен в РФ!",
                    ProductName = "Молоко8",
                    BabyFoodProduct = "No8",
                    Brand = "Brand8",
                    Cis = "Cis8",
                    FatContent = "8%",
                    Header = "Header8",
                    MilkProductType = "MilkProductType8",
                    RawOrigin = "RawOrigin8",
                    Structure = "Structure8",
                    TnVedCode = "TnVedCode8",
                    TnVedCode10 = "TnVedCode108",
                    VetisId = "VetisId8",
                    VolumeWeight = "VolumeWeight8"
                });
                // Same code, Gtin and serial as the entry above, with fields ending in 9.
                MilkStickers.Add(new MarkingStickerMilk()
                {
                    MarkingCode = "010290000000817021sCYkbX+dUUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL345frgpBFo9k8A==",
                    Gtin = "02900000008170",
                    SerialNumber = "sGGdjd+=UUI*T",
                    ManufacturerCountry = "Произведен в РФ!",
                    ProductName = "Молоко9",
                    BabyFoodProduct = "No9",
                    Brand = "Brand9",
                    Cis = "Cis9",
                    FatContent = "9%",
                    Header = "Header9",
                    MilkProductType = "MilkProductType9",
                    RawOrigin = "RawOrigin9",
                    Structure = "Structure9",
                    TnVedCode = "TnVedCode9",
                    TnVedCode10 = "TnVedCode109",
                    VetisId = "VetisId9",
                    VolumeWeight = "VolumeWeight9"
                });
                // The numbered text fields keep the pattern of field name plus entry number, as in
                // Brand10 and VolumeWeight10. Here that makes TnVedCode equal the literal
                // TnVedCode10.
                MilkStickers.Add(new MarkingStickerMilk()
                {
                    MarkingCode = "010290000000817021sCYkbX+dUUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL345frgpBFo9k8A==",
                    Gtin = "02900000008170",
                    SerialNumber = "sGGdjd+=UUI*T",
                    ManufacturerCountry = "Произведен в РФ!",
                    ProductName = "Молоко10",
                    BabyFoodProduct = "No10",
                    Brand = "Brand10",
                    Cis = "Cis10",
                    FatContent = "10%",
                    Header = "Header10",
                    MilkProductType = "MilkProductType10",
                    RawOrigin = "RawOrigin10",
                    Structure = "Structure10",
                    TnVedCode = "TnVedCode10",
                    TnVedCode10 = "TnVedCode1010",
                    VetisId = "VetisId10",
                    VolumeWeight = "VolumeWeight10"
                });
                // Eleventh and last milk sticker. It carries the same shared code as entries eight
                // to ten.
                MilkStickers.Add(new MarkingStickerMilk()
                {
                    MarkingCode = "010290000000817021sCYkbX+dUUI*T\u001D910024\u001D92MDaYapC6SoNm14UfAWlicsQVRlJvxncigJ+FQqS/nDdxTlpB4qp20qJLnFiiPaLtOnWmvXYL345frgpBFo9k8A==",
                    Gtin = "02900000008170",
                    SerialNumber = "sGGdjd+=UUI*T",
                    ManufacturerCountry = "Произведен в РФ!",
                    ProductName = "Молоко11",
                    BabyFoodProduct = "No11",
                    Brand = "Brand11",
                    Cis = "Cis11",
                    FatContent = "11%",
                    Header = "Header11",
                    MilkProductType = "MilkProductType11",
                    RawOrigin = "RawOrigin11",
                    Structure = "Structure11",
                    TnVedCode = "TnVedCode11",
                    TnVedCode10 = "TnVedCode1011",
                    VetisId = "VetisId11",
                    VolumeWeight = "VolumeWeight11"
                });
                // Same mode pass, applied to all eleven milk stickers.
                MilkStickers.ForEach(s => s.SetWorkingMode(Mode.ClientNomenclature));
                // Milk passes false where shoes, clothes and tires pass true, so this is the only
                // sample group with the flag off.
                MilkStickers.ForEach(s => s.SetMarkNomenclatureAsRemains(false));
            }
            
        }

        /// <summary>
        /// Shoes constructor. All ten typed constructors share this parameter shape, and the list's
        /// static type chooses among them. Passing a bare null literal as the last argument matches
        /// all ten equally and does not compile, so a caller has to supply a typed list or a cast.
        /// </summary>
        public MarkingReportModel(string inn, string markingDate, string expireDate, List<MarkingStickerShoes> stickers)
        {
            // The header strings are stored as given: null or empty arguments are kept without any
            // check.
            Inn = inn;
            // Stored unchanged, like Inn, in the same format the caller used.
            MarkingDate = markingDate;
            // Unlike in the sample, the typed constructors always assign ExpireDate, even when the
            // argument is null.
            ExpireDate = expireDate;
            // The list reference itself is stored, so stickers the caller adds or removes later
            // show up in this report. A null argument is stored as null. The other nine lists are
            // left null.
            ShoesStickers= stickers;
        }

        /// <summary>
        /// Clothes constructor, with the same header handling as the shoes one. Only
        /// ClothesStickers is set.
        /// </summary>
        public MarkingReportModel(string inn, string markingDate, string expireDate, List<MarkingStickerClothes> stickers)
        {
            Inn = inn;
            MarkingDate = markingDate;
            ExpireDate = expireDate;
            // Stores the caller's list by reference, as with shoes.
            ClothesStickers = stickers;
        }
        /// <summary>
        /// Tires constructor. The header strings are copied as given and only TiresStickers
        /// receives the list.
        /// </summary>
        public MarkingReportModel(string inn, string markingDate, string expireDate, List<MarkingStickerTires> stickers)
        {
            Inn = inn;
            MarkingDate = markingDate;
            ExpireDate = expireDate;
            // The other nine lists stay null for a report built this way.
            TiresStickers = stickers;
        }
        /// <summary>
        /// Milk constructor. It does not call SetMarkNomenclatureAsRemains, so any flag on the
        /// passed stickers is left as the caller set it.
        /// </summary>
        public MarkingReportModel(string inn, string markingDate, string expireDate, List<MarkingStickerMilk> stickers)
        {
            Inn = inn;
            MarkingDate = markingDate;
            ExpireDate = expireDate;
            // Stored by reference, with the remaining lists left null.
            MilkStickers = stickers;
        }
        /// <summary>
        /// Water constructor. This group has no sample data, so this constructor is the only path
        /// here that fills WaterStickers.
        /// </summary>
        public MarkingReportModel(string inn, string markingDate, string expireDate, List<MarkingStickerWater> stickers)
        {
            Inn = inn;
            MarkingDate = markingDate;
            ExpireDate = expireDate;
            // Caller's list kept as is. Any setup the stickers need is left to the caller, since
            // this constructor calls nothing on them.
            WaterStickers = stickers;
        }
        /// <summary>
        /// Perfum constructor, with the same pattern: three header strings plus one list.
        /// </summary>
        public MarkingReportModel(string inn, string markingDate, string expireDate, List<MarkingStickerPerfum> stickers)
        {
            Inn = inn;
            MarkingDate = markingDate;
            ExpireDate = expireDate;
            // Only PerfumStickers is set. Every other list is null.
            PerfumStickers = stickers;
        }
        /// <summary>
        /// Beer constructor. It is the only path here that fills BeerStickers.
        /// </summary>
        public MarkingReportModel(string inn, string markingDate, string expireDate, List<MarkingStickerBeer> stickers)
        {
            Inn = inn;
            MarkingDate = markingDate;
            ExpireDate = expireDate;
            // Kept by reference. A null argument leaves all ten lists null.
            BeerStickers = stickers;
        }
        /// <summary>
        /// Wheelchairs constructor. It follows the same pattern as the other typed constructors.
        /// </summary>
        public MarkingReportModel(string inn, string markingDate, string expireDate, List<MarkingStickerWheelchairs> stickers)
        {
            Inn = inn;
            MarkingDate = markingDate;
            ExpireDate = expireDate;
            // Only WheelchairsStickers receives the list.
            WheelchairsStickers = stickers;
        }
        /// <summary>
        /// Bio constructor. Like the other groups outside the sample, it needs a typed list to be
        /// chosen by overload resolution.
        /// </summary>
        public MarkingReportModel(string inn, string markingDate, string expireDate, List<MarkingStickerBio> stickers)
        {
            Inn = inn;
            MarkingDate = markingDate;
            ExpireDate = expireDate;
            // Only BioStickers is set. The caller keeps the list object.
            BioStickers = stickers;
        }
        /// <summary>
        /// Antiseptic constructor, the last of the ten typed overloads. A new product group needs
        /// its own property and constructor following this pattern.
        /// </summary>
        public MarkingReportModel(string inn, string markingDate, string expireDate, List<MarkingStickerAntiseptic> stickers)
        {
            Inn = inn;
            MarkingDate = markingDate;
            ExpireDate = expireDate;
            // After this assignment, AntisepticStickers is the only list that can be non-null.
            AntisepticStickers = stickers;
        }
    }
}
