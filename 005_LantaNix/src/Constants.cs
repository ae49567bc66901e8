using System;
using System.Collections.Generic;

namespace LantaNix
{
    /// <summary>
    /// Defines list of parameter names
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Key: Belvodor parameter name as string
        /// Value: Shared parameter GUID
        /// </summary>
        public static IDictionary<string, Guid> BelvodorParameters { get; } = new Dictionary<string, Guid>
        {
            { "catalog_code", new Guid("69bbe648-b1ac-419c-aec7-de9be9dffd6b") },
            { "item_description", new Guid("506cda0f-2d06-4e59-91a7-1a4f2cbde4fa") },
            { "EAN_code", new Guid("8f6f6ccc-ca2a-4af0-af0c-0e359c6cf984") },
            { "GTIN_Code", new Guid("cb04d0a9-a646-4bf9-8a8c-5f1e0a0da552") },
            { "BelvodorMark", new Guid("5cb34cb4-2a42-4b7b-97b3-1871cacab0e5") },
            { "product_serie", new Guid("bdd0bf55-494a-49e3-9be0-c9ec4444374d") },
            { "BelvodorDiameter", new Guid("c759495f-d252-44a6-aea7-4566249a377b") },
            { "BelvodorLength", new Guid("b5304c9b-f394-49af-a61e-5c58abf37237") },
            { "BelvodorSystemName", new Guid("8709c942-25e5-48a3-8f06-6c9ef1d5f9ee") },
            { "BelvodorSystemClassification", new Guid("436f27d1-7b7c-4e16-adc7-fcc7a4a34d26") },
            { "BelvodorSystemType", new Guid("97765165-93fc-45cf-b56b-bd42106a7d19") },
            { "BelvodorPrefabName", new Guid("e7e5703b-70b9-4458-b6be-9f8604e2c46a") },
            { "BelvodorTemplateVersion", new Guid("3fb9fa97-62e2-400e-9a5c-000f9a90dbcf") },
            { "Length", new Guid("0248d0d9-aee7-42c0-9e58-7ff840cee6df") },
            { "Catalogue Code", new Guid("fcfeaf5c-01d3-47d0-aa2e-868894953cd0") },
            { "Product Description", new Guid("59eafd8f-fd3a-4283-ae8b-30ca6ed02dce") }
        };

        /// <summary>
        /// Key: Shared paramater GUID
        /// Value: Belvodor parameter name as string
        /// </summary>
        public static IDictionary<Guid, string> BelvodorParametersInverse { get; } = new Dictionary<Guid, string>
        {
            { new Guid("69bbe648-b1ac-419c-aec7-de9be9dffd6b"),"catalog_code" },
            { new Guid("506cda0f-2d06-4e59-91a7-1a4f2cbde4fa"),"item_description" },
            { new Guid("8f6f6ccc-ca2a-4af0-af0c-0e359c6cf984"),"EAN_code" },
            { new Guid("cb04d0a9-a646-4bf9-8a8c-5f1e0a0da552"),"GTIN_Code" },
            { new Guid("5cb34cb4-2a42-4b7b-97b3-1871cacab0e5"),"BelvodorMark" },
            { new Guid("bdd0bf55-494a-49e3-9be0-c9ec4444374d"),"product_serie" },
            { new Guid("c759495f-d252-44a6-aea7-4566249a377b"),"BelvodorDiameter" },
            { new Guid("b5304c9b-f394-49af-a61e-5c58abf37237"),"BelvodorLength" },
            { new Guid("8709c942-25e5-48a3-8f06-6c9ef1d5f9ee"),"BelvodorSystemName" },
            { new Guid("436f27d1-7b7c-4e16-adc7-fcc7a4a34d26"),"BelvodorSystemClassification" },
            { new Guid("97765165-93fc-45cf-b56b-bd42106a7d19"),"BelvodorSystemType" },
            { new Guid("e7e5703b-70b9-4458-b6be-9f8604e2c46a"),"BelvodorPrefabName" },
            { new Guid("3fb9fa97-62e2-400e-9a5c-000f9a90dbcf"),"BelvodorTemplateVersion" },
            { new Guid("0248d0d9-aee7-42c0-9e58-7ff840cee6df"),"Length" },
            { new Guid("fcfeaf5c-01d3-47d0-aa2e-868894953cd0"),"Catalogue Code" },
            { new Guid("59eafd8f-fd3a-4283-ae8b-30ca6ed02dce"),"Product Description" }
        };
    }
}
