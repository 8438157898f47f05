/*
 * Builds a fixed table of barcode application identifiers once per process. Each entry holds a
 * code, a description, a short title, an allowed data length range, an optional extra-digit kind
 * and a separator flag. The static constructor creates every entry through a chain of private
 * constructors that fill in defaults, keeps five of the entries in static properties, indexes all
 * entries by code in All and records the shortest and longest code length. Entries do not change
 * after construction, and equality, hashing and ordering all depend only on AICode, so two entries
 * with the same code act as one.
 */
using System.Collections.Generic;

namespace BraroLin.DraleRa.EvtaNix.Util
{
    /// <summary>
    /// Instances come only from the private constructors, so the entries built in the static
    /// constructor are the whole set; callers look them up and compare them rather than create
    /// them.
    /// </summary>
    internal class AI : System.IEquatable<AI>, System.IComparable<AI>
    {
        #region "Local members
        /// <summary>
        /// Display text returned by ToString, built once in the constructor from AICode and
        /// Description, e.g. "(21): Serial number".
        /// </summary>
        string _text;
        #endregion

        #region "AI and additional fields"
        /// <summary>
        /// Marks codes whose header carries one digit beyond AICode; any value other than None
        /// makes AICodeLength one longer than AICode.Length, and that digit is not part of the key
        /// in All.
        /// </summary>
        public enum ExtraDigitType
        {
            /// <summary>
            /// Plain codes: AICodeLength equals AICode.Length.
            /// </summary>
            None = 0,
            //used for data amount fields. Wellknown as "3.103. format.
            Point = 1,
            //a flag, indicationg the next bit string should be treated 
            //as serial code of its Parent AI definition.
            //Reserved technical AI.
            Serial = 2
        };

        /// <summary>
        /// Set inside the static constructor to the same instance stored in All under "01".
        /// </summary>
        static public AI Gtin { get; private set; }

        /// <summary>
        /// Holds the "02" entry, the same object stored in All under that code.
        /// </summary>
        static public AI Content { get; private set; }

        /// <summary>
        /// Holds the "21" entry, which takes 0 to 20 data characters and therefore requires a
        /// separator.
        /// </summary>
        static public AI SerialNumber { get; private set; }

        /// <summary>
        /// Holds the "241" entry; its data runs from 0 to 30 characters, so a separator is
        /// required.
        /// </summary>
        static public AI CustomerPartNumber { get; private set; }

        /// <summary>
        /// Holds the "392" entry; it is of the Point kind, so its header is four characters long
        /// while AICode stays "392".
        /// </summary>
        static public AI Price { get; private set; }

        static AI()
        {
            // Set before any entry is made; for non-null values it gives the same order as
            // CompareTo and places null first.
            Comparer = new DefaultComparer();
            // Entries are collected in a list first because the loop below needs index 0 to seed
            // the length bounds; otherwise list order only matters if a code repeats, in which
            // case the later entry wins in All.
            var list = new List<AI>();
            // A single length goes through the fixed-length constructor, so min and max are both
            // 18 and SeparatorRequired ends up false.
            list.Add(new AI("00", "Serial Shipping Container Code (SSCC)", "SSCC", 18));
            list.Add(Gtin = new AI("01", "Global Trade Item Number (GTIN)", "GTIN", 14));
            list.Add(Content = new AI("02", "GTIN of contained trade items", "CONTENT", 14));
            // Entries described as Reserved still get a fixed length and go into All, so a lookup
            // of "03" succeeds; their Title is an empty string.
            list.Add(new AI("03", "Reserved", "", 14));
            list.Add(new AI("04", "Reserved", "", 16));
            // Min 0 and max 20 differ, so the constructor chain sets SeparatorRequired to true.
            list.Add(new AI("10", "Batch or lot number", "BATCH/LOT", 0, 20));
            list.Add(new AI("11", "Production date (YYMMDD)", "PROD DATE", 6));
            list.Add(new AI("12", "Due date (YYMMDD)", "DUE DATE", 6));
            list.Add(new AI("13", "Packaging date (YYMMDD)", "PACK DATE", 6));
            list.Add(new AI("14", "Reserved", "", 6));
            list.Add(new AI("15", "Best before date (YYMMDD)", "BEST BEFORE", 6));
            list.Add(new AI("16", "Sell by date (YYMMDD)", "SELL BY", 6));
            list.Add(new AI("17", "Expiration date (YYMMDD)", "EXPIRY", 6));
            list.Add(new AI("18", "Reserved", "", 6));
            list.Add(new AI("19", "Reserved", "", 6));
            list.Add(new AI("20", "Internal product variant", "VARIANT", 2));
            // The assignment inside Add both stores the entry in the list and publishes it through
            // SerialNumber; both refer to one instance.
            list.Add(SerialNumber = new AI("21", "Serial number", "SERIAL", 0, 20));
            list.Add(new AI("22", "Consumer product variant", "CPV", 0, 20));
            list.Add(new AI("240", "Additional product identification assigned by the manufacturer", "ADDITIONAL ID", 0, 30));
            list.Add(CustomerPartNumber = new AI("241", "Customer part number", "CUST. PART NO.", 0, 30));
            list.Add(new AI("242", "Made-to-Order variation number", "MTO VARIANT", 0, 6));
            list.Add(new AI("243", "Packaging component number", "PCN", 0, 20));
            list.Add(new AI("250", "Secondary serial number", "SECONDARY SERIAL", 0, 30));
            list.Add(new AI("251", "Reference to source entity", "REF. TO SOURCE", 0, 30));
            // Variable length with a floor: data runs from 13 to 30 characters, and
            // SeparatorRequired is true because 13 != 30.
            list.Add(new AI("253", "Global Document Type Identifier (GDTI)", "GDTI", 13, 30));
            list.Add(new AI("254", "GLN extension component", "GLN EXTENSION COMPONENT", 0, 20));
            list.Add(new AI("255", "Global Coupon Number (GCN)", "GCN", 13, 25));
            list.Add(new AI("30", "Variable count of items (variable measure trade item)", "VAR. COUNT", 0, 8));
            // Six fixed data characters with a Point digit: AICodeLength becomes 3 + 1 = 4, and
            // SeparatorRequired is false because both lengths are 6.
            list.Add(new AI("310", "Net weight, kilograms (variable measure trade item)", "NET WEIGHT (kg)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("311", "Length or first dimension, metres (variable measure trade item)", "LENGTH (m)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("312", "Width, diameter, or second dimension, metres (variable measure trade item)", "WIDTH (m)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("313", "Depth, thickness, height, or third dimension, metres (variable measure trade item)", "HEIGHT (m)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("314", "Area, square metres (variable measure trade item)", "AREA (m2)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("315", "Net volume, litres (variable measure trade item)", "NET VOLUME (l)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("316", "Net volume, cubic metres (variable measure trade item)", "NET VOLUME (m3)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("320", "Net weight, pounds (variable measure trade item)", "NET WEIGHT (lb)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("321", "Length or first dimension, inches (variable measure trade item)", "LENGTH (i)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("322", "Length or first dimension, feet (variable measure trade item)", "LENGTH (f)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("323", "Length or first dimension, yards (variable measure trade item)", "LENGTH (y)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("324", "Width, diameter, or second dimension, inches (variable measure trade item)", "WIDTH (i)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("325", "Width, diameter, or second dimension, feet (variable measure trade item)", "WIDTH (f)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("326", "Width, diameter, or second dimension, yards (variable measure trade item)", "WIDTH (y)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("327", "Depth, thickness, height, or third dimension, inches (variable measure trade item)", "HEIGHT (i)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("328", "Depth, thickness, height, or third dimension, feet (variable measure trade item)", "HEIGHT (f)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("329", "Depth, thickness, height, or third dimension, yards (variable measure trade item)", "HEIGHT (y)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("330", "Logistic weight, kilograms", "GROSS WEIGHT (kg)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("331", "Length or first dimension, metres", "LENGTH (m), log", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("332", "Width, diameter, or second dimension, metres", "WIDTH (m), log", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("333", "Depth, thickness, height, or third dimension, metres", "HEIGHT (m), log", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("334", "Area, square metres", "AREA (m2), log", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("335", "Logistic volume, litres", "VOLUME (l), log", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("336", "Logistic volume, cubic metres", "VOLUME (m3), log", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("337", "Kilograms per square metre", "KG PER m2", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("340", "Logistic weight, pounds", "GROSS WEIGHT (lb)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("341", "Length or first dimension, inches", "LENGTH (i), log", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("342", "Length or first dimension, feet", "LENGTH (f), log", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("343", "Length or first dimension, yards", "LENGTH (y), log", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("344", "Width, diameter, or second dimension, inches", "WIDTH (i), log", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("345", "Width, diameter, or second dimension, feet", "WIDTH (f), log", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("346", "Width, diameter, or second dimension, yard", "WIDTH (y), log", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("347", "Depth, thickness, height, or third dimension, inches", "HEIGHT (i), log", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("348", "Depth, thickness, height, or third dimension, feet", "HEIGHT (f), log", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("349", "Depth, thickness, height, or third dimension, yards", "HEIGHT (y), log", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("350", "Area, square inches (variable measure trade item)", "AREA (i2)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("351", "Area, square feet (variable measure trade item)", "AREA (f2)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("352", "Area, square yards (variable measure trade item)", "AREA (y2)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("353", "Area, square inches", "AREA (i2), log", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("354", "Area, square feet", "AREA (f2), log", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("355", "Area, square yards", "AREA (y2), log", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("356", "Net weight, troy ounces (variable measure trade item)", "NET WEIGHT (t)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("357", "Net weight (or volume), ounces (variable measure trade item)", "NET VOLUME (oz)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("360", "Net volume, quarts (variable measure trade item)", "NET VOLUME (q)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("361", "Net volume, gallons U.S. (variable measure trade item)", "NET VOLUME (g)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("362", "Logistic volume, quarts", "VOLUME (q), log", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("363", "Logistic volume, gallons U.S.", "VOLUME (g), log", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("364", "Net volume, cubic inches (variable measure trade item)", "VOLUME (i3)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("365", "Net volume, cubic feet (variable measure trade item)", "VOLUME (f3)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("366", "Net volume, cubic yards (variable measure trade item)", "VOLUME (y3)", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("367", "Logistic volume, cubic inches", "VOLUME (i3), log", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("368", "Logistic volume, cubic feet", "VOLUME (f3), log", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("369", "Logistic volume, cubic yards", "VOLUME (y3), log", 6, AI.ExtraDigitType.Point));
            list.Add(new AI("37", "Count of trade items or trade item pieces contained in a logistic unit", "COUNT", 0, 8));
            // Point kind with variable data of 0 to 15 characters, so the header is four
            // characters long and SeparatorRequired comes out true.
            list.Add(new AI("390", "Applicable amount payable or Coupon value, local currency", "AMOUNT", 0, 15, AI.ExtraDigitType.Point));
            list.Add(new AI("391", "Applicable amount payable with ISO currency code", "AMOUNT", 3, 18, AI.ExtraDigitType.Point));
            list.Add(Price = new AI("392", "Applicable amount payable, single monetary area (variable measure trade item)", "PRICE", 0, 15, AI.ExtraDigitType.Point));
            list.Add(new AI("393", "Applicable amount payable with ISO currency code (variable measure trade item)", "PRICE", 3, 18, AI.ExtraDigitType.Point));
            // Min and max are both 4, which would yield false, so the separator flag is passed
            // explicitly as true straight to the full constructor.
            list.Add(new AI("394", "Percentage discount of a coupon", "PRCNT OFF", 4, 4, AI.ExtraDigitType.Point, true));
            list.Add(new AI("400", "Customer's purchase order number", "ORDER NUMBER", 0, 30));
            list.Add(new AI("401", "Global Identification Number for Consignment (GINC)", "GINC", 0, 30));
            // The (fixed length, bool) overload keeps min and max at 17 and still forces
            // SeparatorRequired to true.
            list.Add(new AI("402", "Global Shipment Identification Number (GSIN)", "GSIN", 17, true));
            list.Add(new AI("403", "Routing code", "ROUTE", 0, 30));
            list.Add(new AI("410", "Ship to - Deliver to Global Location Number", "SHIP TO LOC", 13));
            list.Add(new AI("411", "Bill to - Invoice to Global Location Number", "BILL TO", 13));
            list.Add(new AI("412", "Purchased from Global Location Number", "PURCHASE FROM", 13));
            list.Add(new AI("413", "Ship for - Deliver for - Forward to Global Location Number", "SHIP FOR LOC", 13));
            list.Add(new AI("414", "Identification of a physical location - Global Location Number", "LOC No", 13));
            list.Add(new AI("415", "Global Location Number of the invoicing party", "PAY TO", 13));
            list.Add(new AI("416", "GLN of the production or service location", "PROD/SERV LOC", 13));
            list.Add(new AI("420", "Ship to - Deliver to postal code within a single postal authority", "SHIP TO POST", 0, 20));
            list.Add(new AI("421", "Ship to - Deliver to postal code with ISO country code", "SHIP TO POST", 3, 12));
            list.Add(new AI("422", "Country of origin of a trade item", "ORIGIN", 3, true));
            list.Add(new AI("423", "Country of initial processing", "COUNTRY - INITIAL PROCESS.", 3, 15));
            list.Add(new AI("424", "Country of processing", "COUNTRY - PROCESS.", 3, true));
            list.Add(new AI("425", "Country of disassembly", "COUNTRY - DISASSEMBLY", 3, 15));
            list.Add(new AI("426", "Country covering full process chain", "COUNTRY – FULL PROCESS", 3, true));
            list.Add(new AI("427", "Country subdivision of origin", "ORIGIN SUBDIVISION", 0, 3));
            list.Add(new AI("7001", "NATO Stock Number (NSN)", "NSN", 13, true));
            list.Add(new AI("7002", "UN/ECE meat carcasses and cuts classification", "MEAT CUT", 0, 30));
            list.Add(new AI("7003", "Expiration date and time", "EXPIRY TIME", 10, true));
            list.Add(new AI("7004", "Active potency", "ACTIVE POTENCY", 0, 4));
            list.Add(new AI("7005", "Catch area", "CATCH AREA", 0, 12));
            list.Add(new AI("7006", "First freeze date", "FIRST FREEZE DATE", 6, true));
            list.Add(new AI("7007", "Harvest date", "HARVEST DATE", 6, 12));
            list.Add(new AI("7008", "Species for fishery purposes", "AQUATIC SPECIES", 0, 3));
            list.Add(new AI("7009", "Fishing gear type", "FISHING GEAR TYPE", 0, 10));
            list.Add(new AI("7010", "Production method", "PROD METHOD", 0, 2));
            list.Add(new AI("7020", "Refurbishment lot ID", "REFURB LOT", 0, 20));
            list.Add(new AI("7021", "Functional status", "FUNC STAT", 0, 20));
            list.Add(new AI("7022", "Revision status", "REV STAT", 0, 20));
            list.Add(new AI("7023", "Global Individual Asset Identifier (GIAI) of an assembly", "GIAI – ASSEMBLY", 0, 30));
            // Serial kind: header length is 3 + 1 = 4, data runs from 3 to 30 characters, and a
            // separator is required.
            list.Add(new AI("703", "Number of processor with ISO Country Code", "PROCESSOR", 3, 30, AI.ExtraDigitType.Serial));
            list.Add(new AI("710", "National Healthcare Reimbursement Number (NHRN) – Germany PZN", "NHRN PZN", 0, 20));
            list.Add(new AI("711", "National Healthcare Reimbursement Number (NHRN) – France CIP", "NHRN CIP", 0, 20));
            list.Add(new AI("712", "National Healthcare Reimbursement Number (NHRN) – Spain CN", "NHRN CN", 0, 20));
            list.Add(new AI("713", "National Healthcare Reimbursement Number (NHRN) – Brasil DRN", "NHRN DRN", 0, 20));
            list.Add(new AI("714", "National Healthcare Reimbursement Number (NHRN) – Portugal AIM", "NHRN AIM", 0, 20));
            // Serial kind with a two-character minimum: AICodeLength is 4, data runs from 2 to 30
            // characters, and a separator is required.
            list.Add(new AI("723", "Certification reference", "CERT", 2, 30, AI.ExtraDigitType.Serial));
            list.Add(new AI("8001", "Roll products (width, length, core diameter, direction, splices)", "DIMENSIONS", 14, true));
            list.Add(new AI("8002", "Cellular mobile telephone identifier", "CMT No", 0, 20));
            list.Add(new AI("8003", "Global Returnable Asset Identifier (GRAI)", "GRAI", 14, 30));
            list.Add(new AI("8004", "Global Individual Asset Identifier (GIAI)", "GIAI", 0, 30));
            list.Add(new AI("8005", "Price per unit of measure", "PRICE PER UNIT", 6, true));
            list.Add(new AI("8006", "Identification of an individual trade item piece", "ITIP", 18, true));
            list.Add(new AI("8007", "International Bank Account Number (IBAN)", "IBAN", 0, 34));
            list.Add(new AI("8008", "Date and time of production", "PROD TIME", 8, 12));
            list.Add(new AI("8009", "Optically Readable Sensor Indicator", "OPTSEN", 0, 50));
            list.Add(new AI("8010", "Component/Part Identifier (CPID)", "CPID", 0, 30));
            list.Add(new AI("8011", "Component/Part Identifier serial number (CPID SERIAL)", "CPID SERIAL", 0, 12));
            list.Add(new AI("8012", "Software version", "VERSION", 0, 20));
            list.Add(new AI("8013", "Global Model Number (GMN)", "GMN", 0, 30));
            list.Add(new AI("8017", "Global Service Relation Number to identify the relationship between an organisation offering services and the provider of services", "GSRN - PROVIDER", 18, true));
            list.Add(new AI("8018", "Global Service Relation Number to identify the relationship between an organisation offering services and the recipient of services", "GSRN - RECIPIENT", 18, true));
            list.Add(new AI("8019", "Service Relation Instance Number (SRIN)", "SRIN", 0, 10));
            list.Add(new AI("8020", "Payment slip reference number", "REF No", 0, 25));
            list.Add(new AI("8026", "Identification of pieces of a trade item (ITIP) contained in a logistic unit", "ITIP CONTENT", 18, true));
            // Empty title: Title may be an empty string, so code that displays Title cannot count
            // on getting a label.
            list.Add(new AI("8110", "Coupon code identification for use in North America", "", 0, 70));
            list.Add(new AI("8111", "Loyalty points of a coupon", "POINTS", 4, true));
            list.Add(new AI("8112", "Positive offer file coupon code identification for use in North America", "", 0, 70));
            list.Add(new AI("8200", "Extended Packaging URL", "PRODUCT URL", 0, 70));
            // Codes "90" to "99" share the title "INTERNAL", so Title does not identify an entry;
            // only AICode does.
            list.Add(new AI("90", "Information mutually agreed between trading partner", "INTERNAL", 0, 30));
            list.Add(new AI("91", "Company internal information", "INTERNAL", 0, 90));
            list.Add(new AI("92", "Company internal information", "INTERNAL", 0, 90));
            list.Add(new AI("93", "Company internal information", "INTERNAL", 0, 90));
            list.Add(new AI("94", "Company internal information", "INTERNAL", 0, 90));
            list.Add(new AI("95", "Company internal information", "INTERNAL", 0, 90));
            list.Add(new AI("96", "Company internal information", "INTERNAL", 0, 90));
            list.Add(new AI("97", "Company internal information", "INTERNAL", 0, 90));
            list.Add(new AI("98", "Company internal information", "INTERNAL", 0, 90));
            list.Add(new AI("99", "Company internal information", "INTERNAL", 0, 90));

            // Built after the list is complete. Keys are AICode without any extra digit, so an
            // entry of the Point kind is stored under its three-character code, e.g. "310", not
            // under its four-character header.
            All = new Dictionary<string, AI>();
            for(var index = 0; index < list.Count; index++)
            {
                var ai = list[index];

                // Uses AICode.Length, not AICodeLength, so the extra digit is not counted; with
                // this table the maximum is 4, from codes such as "7001".
                if(index == 0 || ai.AICode.Length > MaxAICodeLength)
                {
                    MaxAICodeLength = ai.AICode.Length;
                }

                // The index == 0 test matters here: MinAICodeLength starts at 0 and no code is
                // shorter, so without the test the minimum would stay 0; with this table it
                // becomes 2.
                if(index == 0 || ai.AICode.Length < MinAICodeLength)
                {
                    MinAICodeLength = ai.AICode.Length;
                }

                // Indexer assignment replaces an existing key instead of throwing, so a repeated
                // code would keep the later entry.
                All[ai.AICode] = ai;
            }

        }
        #endregion

        #region "Global AI settigns and constructors"
        /// <summary>
        /// Reached only through the static Comparer property, for ordering sequences that may
        /// contain null entries.
        /// </summary>
        private class DefaultComparer : IComparer<AI>
        {
            public int Compare(AI x, AI y)
            {
                if (x == null)
                {
                    // Null sorts before any entry, and two nulls compare equal.
                    return y == null ? 0 : -1;
                }

                // Non-null values are compared by AICode text with string.CompareTo, which is
                // culture-sensitive and works character by character, not numerically, so "240"
                // sorts before "30" and "7001" before "703".
                return y == null ? 1 : x.AICode.CompareTo(y.AICode);
            }
        }

        /// <summary>
        /// Maps each code to its entry; it is filled once by the static constructor, with one entry
        /// per distinct code.
        /// </summary>
        public static Dictionary<string, AI> All { get; private set; }

        /// <summary> Статическая переменная для сравнения двух объектов типа AI </summary>
        public static IComparer<AI> Comparer { get; private set; }

        /// <summary> Служебная переменная для определения минимального из допустимых в заголовках AI размера АИ-кода (2 байта) </summary>
        internal static int MinAICodeLength { get; private set; }

        /// <summary> Служебная переменная для определения максимального размера поддерживаемого АИ-кода штрихкода (4 байта) </summary>
        internal static int MaxAICodeLength { get; private set; }

        /// <summary>
        /// Fixed-length form: the single length serves as both minimum and maximum, which later
        /// makes SeparatorRequired false.
        /// </summary>
        private AI(string code, string description, string title, int fixedLength) : this(code, description, title, fixedLength, fixedLength)
        {
        }

        /// <summary>
        /// Range form with no extra digit; SeparatorRequired is derived from whether the two
        /// lengths differ.
        /// </summary>
        private AI(string code, string description, string title, int minLength, int maxLength) : this(code, description, title, minLength, maxLength, AI.ExtraDigitType.None)
        {
        }

        /// <summary>
        /// Derives SeparatorRequired as minLength != maxLength: 0 and 20 give true, 6 and 6 give
        /// false.
        /// </summary>
        private AI(string code, string description, string title, int minLength, int maxLength, AI.ExtraDigitType extraDigit) :
            this(code, description, title, minLength, maxLength, extraDigit, minLength != maxLength)
        {
        }

        /// <summary>
        /// Fixed length with an extra digit; it passes the length twice, so the separator flag
        /// comes out false.
        /// </summary>
        private AI(string code, string description, string title, int fixedLength, AI.ExtraDigitType extraDigit) :
            this(code, description, title, fixedLength, fixedLength, extraDigit)
        {
        }

        /// <summary>
        /// Fixed length with an explicit separator flag, for entries that need a separator even
        /// though their data length does not vary.
        /// </summary>
        private AI(string code, string description, string title, int fixedLength, bool separatorRequired) : this(code, description, title, fixedLength, fixedLength, AI.ExtraDigitType.None, separatorRequired)
        {
        }

        /// <summary>
        /// Every other constructor ends here, and it is the only place the properties are set, so
        /// an entry's values do not change after creation.
        /// </summary>
        private AI(string code, string description, string title, int minLength, int maxLength, AI.ExtraDigitType extraDigit, bool separatorRequired)
        {
            this.AICode = code;
            this.Description = description;
            this.Title = title;
            this.MinDataLength = minLength;
            this.MaxDataLength = maxLength;
            this.ExtraDigit = extraDigit;
            this.SeparatorRequired = separatorRequired;
            this.AICodeLength = this.AICode.Length + (extraDigit != AI.ExtraDigitType.None ? 1 : 0);
            // Built once, so ToString returns the same string on each call without concatenating.
            _text = "(" + this.AICode + "): " + this.Description;
        }
        #endregion

        #region "Properties"

        /// <summary> Код AI заголовка </summary>
        public string AICode { get; private set; }

        /// <summary> Описание смысла AI кода </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Short display label; it is empty for some entries and repeated across others, e.g.
        /// "AMOUNT" for both "390" and "391".
        /// </summary>
        public string Title { get; private set; }

        /// <summary> Признак специального счетного разряда </summary>
        public AI.ExtraDigitType ExtraDigit { get; private set; }

        /// <summary> Минимальный размер поля данных </summary>
        public int MinDataLength { get; private set; }

        /// <summary> Максимальный размер поля данных </summary>
        public int MaxDataLength { get; private set; }

        /// <summary> Полный размер поля АИ кода заголовка. Включает в себя точку специального счетного разряда.
        /// То есть для кодов формата 3.103 размер строки поля AICode = 3, удлинение сдвигает AICodeLength до 4 </summary>
        public int AICodeLength { get; private set; }

        /// <summary> Must this AI be followed by a separator (unless its followed by variable length AI). </summary>
        public bool SeparatorRequired { get; private set; }
        #endregion

        #region "Operators similar to strings"
        /// <summary>
        /// Equality by AICode that accepts null on either side.
        /// </summary>
        public static bool operator ==(AI left, AI right)
        {
            // The two-argument Equals here is the static object.Equals, which returns true only
            // when left is null; writing left == null would call this operator again and recurse.
            // If left is null, the result is whether right is also null; otherwise Equals(AI)
            // compares the codes.
            return Equals(left, null) ? Equals(right, null) : left.Equals(right);
        }

        public static bool operator !=(AI left, AI right)
        {
            return !(left == right);
        }

        /// <summary>
        /// The relational operators call left.CompareTo, so both operands must be non-null; use
        /// Comparer for ordering that tolerates null.
        /// </summary>
        public static bool operator >(AI left, AI right)
        {
            return left.CompareTo(right) > 0;
        }

        public static bool operator >=(AI left, AI right)
        {
            return left.CompareTo(right) >= 0;
        }

        public static bool operator <(AI left, AI right)
        {
            return left.CompareTo(right) < 0;
        }

        public static bool operator <=(AI left, AI right)
        {
            return left.CompareTo(right) <= 0;
        }

        public override int GetHashCode()
        {
            // Hashes only AICode, matching Equals, so entries with the same code fall into the
            // same bucket of a hash-based collection.
            return this.AICode.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // The as cast yields null for anything that is not an AI, and that case returns false
            // on the next line.
            var other = obj as AI;

            // Equals(other, null) again resolves to the static object.Equals; a non-null other
            // then goes to Equals(AI).
            return Equals(other, null) ? false : Equals(other);
        }

        public override string ToString()
        {
            return _text;
        }
        #endregion

        #region IEquatable and IComparable
        public bool Equals(AI other)
        {
            // Ordinal string == on AICode; a null other gives false.
            return Equals(other, null) ? false : this.AICode == other.AICode;
        }

        public int CompareTo(AI other)
        {
            // Gives the same text ordering as DefaultComparer for non-null values; other must be
            // non-null because its AICode is read directly.
            return this.AICode.CompareTo(other.AICode);
        }
        #endregion
    }
}
