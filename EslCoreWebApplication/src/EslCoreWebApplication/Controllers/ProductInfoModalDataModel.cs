/*
 * A property bag for one product whose labels come from the Strings resource type, because each
 * Display attribute names a resource key rather than literal text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Mivanix.EslControl.Languages;
using EslCoreWebApplication;
using Microsoft.AspNetCore.Mvc;

namespace EslCoreWebApplication.Controllers
{
    public class ProductInfoModalDataModel
    {
        /// <summary>
        /// Values are typed as Object, so callers must know each key's type.
        /// </summary>
        [Display(Name = "LabelPrimaryKeyField", ResourceType = typeof(Strings))]
        public Dictionary<String, Object> PrimaryKey { get; set; }

        [Display(Name = "LabelUidField", ResourceType = typeof(Strings))]
        public String Uid { get; set; }

        [Display(Name = "LabelDescriptionField", ResourceType = typeof(Strings))]
        public String Desc { get; set; }

        /// <summary>
        /// The label uses the resource key LabelFromPriceField, not one matching the property name.
        /// </summary>
        [Display(Name = "LabelFromPriceField", ResourceType = typeof(Strings))]
        public String StandardPrice { get; set; }

        [Display(Name = "LabelSellPriceField", ResourceType = typeof(Strings))]
        public String SellPrice { get; set; }

        /// <summary>
        /// The label key LabelLinkedEsls is not the property's name.
        /// </summary>
        [Display(Name = "LabelLinkedEsls", ResourceType = typeof(Strings))]
        public String[] ESLMacs { get; set; }
    }
}
