/*
 * Defines the JSON shapes for the ISMP API. These cover product card lookups (ProductKmtResponse
 * with identifiers and attributes), the PutToRecilculation and RemoveDocument request bodies with
 * their per-product items, certificates and licences, and the result list for submitted documents.
 * Newtonsoft JsonProperty attributes fix the snake_case wire names. Renaming a C# property keeps
 * the wire format, while editing an attribute changes it. DocumentRequest carries a document as a
 * string together with its format, type and signature.
 */
#region

using System;
using Newtonsoft.Json;
using BraroLin.DraleRa.CrptConnector.Ismp.Model;

#endregion

namespace BraroLin.DraleRa.CrptConnector.Ismp.ApiObjects
{
    /// <summary>
    /// One certificate on a PutToRecilculationProductItem, sent under "certificate_document_data".
    /// Dates are plain strings, so the caller's text goes out unchanged, with no formatting done
    /// here.
    /// </summary>
    public class CertificateInfo
    {
        #region Properties

        [JsonProperty("certificate_type")]
        public string CertificateType { get; set; }

        [JsonProperty("certificate_date")]
        public string CertificateDate { get; set; }

        [JsonProperty("certificate_number")]
        public string CertificateNumber { get; set; }

        [JsonProperty("well_number")]
        public string WellNumber{ get; set; }

        #endregion
    }

    /// <summary>
    /// Participant record whose "shortName", "fullName" and address keys are camelCase, unlike the
    /// snake_case keys elsewhere in this file.
    /// </summary>
    public class CrptContragent
    {
        #region Properties

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("inn")]
        public string Inn { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("shortName")]
        public string ShortName { get; set; }

        [JsonProperty("fullName")]
        public string FullName { get; set; }

        [JsonProperty("legalAddress")]
        public string LegalAddress { get; set; }

        [JsonProperty("actualAddress")]
        public string ActualAddress { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }


        #endregion
    }

    /// <summary>
    /// Has no JsonProperty attributes, so its keys follow the serializer settings. DeclarationDate
    /// is nullable, so an absent date stays null and never reads as a default.
    /// </summary>
    public class Custom
    {
        #region Properties

        public DateTime? DeclarationDate      { get; set; }
        public string    DeclarationNumber    { get; set; }
        public string    CustomCode           { get; set; }
        public int       DecisionCode         { get; set; }


        #endregion
    }

    /// <summary>
    /// One entry of PutRecilculationResponse.Result; status comes back as a string, not a number.
    /// </summary>
    public class DocumentResult
    {
        #region Properties

        [JsonProperty("number")]
        public string Number { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        #endregion
    }

    /// <summary>
    /// One identifier of a product card. Multiplier is an int here, although ProductProperty
    /// declares the same "multiplier" key as a string.
    /// </summary>
    public class GoodIdentified
    {
        #region Properties

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("multiplier")]
        public int Multiplier { get; set; }

        [JsonProperty("level")]
        public string Level { get; set; }


        #endregion
    }

    /// <summary>
    /// Licence number and date as strings, listed under "licences" on each
    /// PutToRecilculationProductItem.
    /// </summary>
    public class LicenceInfo
    {
        #region Properties

        [JsonProperty("licence_number")]
        public string LicenceNumber { get; set; }

        [JsonProperty("licence_date")]
        public string LicenceDate { get; set; }

        #endregion
    }

    /// <summary>
    /// Product card lookup reply: an integer API version and an array of ProductResult under
    /// "result".
    /// </summary>
    public class ProductKmtResponse
    {
        #region Properties

        [JsonProperty("apiversion")]
        public int ApiVersion { get; set; }

        [JsonProperty("result")]
        public ProductResult[] Result { get; set; }

        #endregion
    }

    /// <summary>
    /// One attribute of a product card; every value, including multiplier and level, is kept as a
    /// string.
    /// </summary>
    public class ProductProperty
    {
        #region Properties

        [JsonProperty("attr_id")]
        public string Id { get; set; }
        
        [JsonProperty("attr_name")]
        public string Name { get; set; }
        
        [JsonProperty("attr_value")]
        public string Value { get; set; }

        [JsonProperty("multiplier")]
        public string Multiplier { get; set; }

        [JsonProperty("level")]
        public string Level { get; set; }


        #endregion
    }

    public class ProductResult
    {
        #region Properties

        [JsonProperty("good_id")]
        public int Id { get; set; }

        [JsonProperty("good_name")]
        public string Name { get; set; }

        [JsonProperty("identified_by")]
        public GoodIdentified[] IdentifiedBy { get; set; }

        [JsonProperty("good_attrs")]
        public ProductProperty[] GoodAttrs { get; set; }

        #endregion
    }

    /// <summary>
    /// Reply to a submitted document, holding the "results" array of numbers and statuses.
    /// </summary>
    public class PutRecilculationResponse  
    {
        #region Properties

        [JsonProperty("results")]
        public DocumentResult[] Result { get; set; }

        #endregion
    }

    /// <summary>
    /// Request body with the trade participant INN and a "products_list" of stock items. Its keys
    /// are the same as those of the internal Document class.
    /// </summary>
    public class PutToRecilculationStockDocument
    {
        #region Properties

        [JsonProperty("trade_participant_inn")]
        public string TradeParticipantInn { get; set; }

        [JsonProperty("products_list")]
        public PutToRecilculationStockProductItem[] ProductList { get; set; }

        #endregion
    }

    /// <summary>
    /// One stock item identified by ki and kitu, with certificate, declaration and country data all
    /// sent as strings.
    /// </summary>
    public class PutToRecilculationStockProductItem
    {
        #region Properties

        [JsonProperty("certificate_date")]
        public string CertificateDate { get; set; }

        [JsonProperty("certificate_number")]
        public string CertificateNumber { get; set; }

        [JsonProperty("certificate_type")]
        public string CertificateType { get; set; }

        [JsonProperty("declaration_date")]
        public string DeclarationDate { get; set; }

        [JsonProperty("declaration_number")]
        public string DeclarationNumber { get; set; }

        [JsonProperty("ki")]
        public string Ki { get; set; }

        [JsonProperty("kitu")]
        public string Kitu { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        #endregion
    }

    /// <summary>
    /// Several property names differ from their keys. RemoveReason goes out as "action", RemoveDate
    /// as "action_date" and DocumentName as "primary_document_custom_name", so search by key when
    /// matching the API.
    /// </summary>
    public class RemoveDocument
    {
        #region Properties

        [JsonProperty("inn")]
        public string Inn                   { get; set; }
        [JsonProperty("buyer_inn")]
        public string BuyerInn              { get; set; }
        [JsonProperty("action")]
        public string RemoveReason          { get; set; }
        [JsonProperty("action_date")]
        public string RemoveDate            { get; set; }
        [JsonProperty("withdrawal_type_other")]
        public string WithdrawalTypeOther   { get; set; }
        [JsonProperty("document_type")]
        public string DocumentType          { get; set; }
        [JsonProperty("document_number")]
        public string DocumentNumber        { get; set; }
        [JsonProperty("document_date")]
        public string DocumentDate          { get; set; }
        [JsonProperty("primary_document_custom_name")]
        public string DocumentName          { get; set; }
        [JsonProperty("fias_id")]
        public string FiasId                { get; set; }
        [JsonProperty("products")]
        public RemoveFromRecilculationProductItem[] Products { get; set; }




        #endregion
    }

    /// <summary>
    /// One GTIN line of a RemoveDocument, with an integer quantity and a float cost.
    /// </summary>
    public class RemoveFromRecilculationProductItem
    {

        #region Properties

        [JsonProperty("gtin")]
        public string Gtin { get; set; }

        [JsonProperty("gtin_quantity")]
        public int GtinQuantity { get; set; }

        [JsonProperty("product_cost")]
        public float ProductCost { get; set; }

        #endregion
    }

    /// <summary>
    /// Two keys, "products" and "products_list", each take an array of the same item type.
    /// DecisionCode is an int, so under default settings an unset value goes out as 0.
    /// </summary>
    public class PutToRecilculationDocument
    {
        #region Properties

        [JsonProperty("participant_inn")]
        public string ParticipantInn { get; set; }

        [JsonProperty("trade_participant_inn")]
        public string TradeParticipantInn { get; set; }

        [JsonProperty("production_date")]
        public string ProductionDate { get; set; }

        [JsonProperty("producer_inn")]
        public string ProducerInn { get; set; }

        [JsonProperty("owner_inn")]
        public string OwnerInn { get; set; }

        [JsonProperty("production_type")]
        public string ProductionType { get; set; }

        [JsonProperty("production_order")]
        public string ProductionOrder { get; set; }

        [JsonProperty("products")]
        public PutToRecilculationProductItem[] Products { get; set; }

        [JsonProperty("products_list")]
        public PutToRecilculationProductItem[] ProductList { get; set; }

        [JsonProperty("declaration_date")]
        public string DeclarationDate { get; set; }

        [JsonProperty("declaration_number")]
        public string DeclarationNumber { get; set; }

        [JsonProperty("customs_code")]
        public string CustomCode { get; set; }

        [JsonProperty("decision_code")]
        public int DecisionCode { get; set; }

        #endregion
    }

    /// <summary>
    /// Carries both the "uit_code"/"uitu_code" pair and the "uit"/"uitu" pair as separate keys,
    /// along with optional arrays of licences and certificates.
    /// </summary>
    public class PutToRecilculationProductItem
    {
        #region Properties

        [JsonProperty("production_date")]
        public string ProductionDate { get; set; }

        [JsonProperty("uit_code")]
        public string UitCode { get; set; }

        [JsonProperty("uitu_code")]
        public string UituCode { get; set; }

        [JsonProperty("uit")]
        public string Uit { get; set; }

        [JsonProperty("uitu")]
        public string Uitu { get; set; }

        [JsonProperty("tnved_code")]
        public string TnvedCode { get; set; }

        [JsonProperty("vsd_number")]
        public string VsdNumber { get; set; }

        [JsonProperty("licences")]
        public LicenceInfo[] Licences { get; set; }

        [JsonProperty("certificate_document_data")]
        public CertificateInfo[] Certificates { get; set; }

        #endregion
    }

    /// <summary>
    /// Internal product entry without JsonProperty attributes, so its keys depend on the
    /// serializer's naming settings.
    /// </summary>
    class DocumentProduct
    {
        public string Ki { get; set; }
        public string Kitu { get; set; }
    }
    /// <summary>
    /// Internal body with the same keys as PutToRecilculationStockDocument, but each product
    /// carries only Ki and Kitu.
    /// </summary>
    class Document
    {
        [JsonProperty("trade_participant_inn")]
        public string TradeParticipantInn { get; set; }

        [JsonProperty("products_list")]
        public DocumentProduct[] ProductList { get; set; }
    }

    /// <summary>
    /// Request envelope; Type and Signature carry no JsonProperty, so the camel-case settings it
    /// is sent with name them "type" and "signature".
    /// </summary>
    class DocumentRequest
    {
        /// <summary>
        /// ProductDocument is a string, so the document goes here already in text form, not as a
        /// nested JSON object.
        /// </summary>
        [JsonProperty("product_document")]
        public string ProductDocument { get; set; }
        [JsonProperty("document_format")]
        public string DocumentFormat { get; set; }
        public string Type { get; set; }
        public string Signature { get; set; }
    }
} 
