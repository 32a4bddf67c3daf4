/*
 * Carries a withdrawal request: Transaction's fields plus a list of denominations, each holding
 * currency, value, level and type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace VALVAVO.API.Content
{
    public class WithdrawalDenominations : Transaction
    {

        /// <summary>
        /// Validation fails on null; an empty list passes.
        /// </summary>
        [Required]
        public List<SimpleDenomination> Denominations { get; set; }
    }

    public class SimpleDenomination
    {
        public string Currency { get; set; }
        public int Value { get; set; }
        public int Level { get; set; }
        public string Type { get; set; }
    }
}
