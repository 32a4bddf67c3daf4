/*
 * Request and response shapes that the API binds from JSON bodies: denomination levels and
 * statuses, device configuration, door and operation flags, report filters, users and transaction
 * requests. The payment, withdrawal and set-levels requests all extend Transaction, so each one
 * carries TransactionId, Reason and Reference alongside its own fields. The types hold no logic
 * beyond constructor defaults. Validation comes from the [Required] attributes and from the
 * controllers that read these types.
 */
using VALVAVO.Solvano;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace VALVAVO.API.Content
{
    /// <summary>
    /// The constructor fills Denominations with an empty list. A body that omits the key therefore
    /// still passes the [Required] check with zero entries, and only an explicit null fails it.
    /// </summary>
    public class DenominationLevel
    {
        [Required]
        public List<SetDenominationLevel> Denominations { get; set; }

        public DenominationLevel()
        {
            Denominations = new List<SetDenominationLevel>();
        }
    }

    /// <summary>
    /// One entry of a DenominationLevel request. Any field the body leaves out keeps its
    /// constructor default of an empty currency, a zero value or a zero level.
    /// </summary>
    public class SetDenominationLevel
    {
        public string Currency { get; set; }
        public int Value { get; set; }
        public int Level { get; set; }

        public SetDenominationLevel()
        {
            Currency = "";
            Value = 0;
            Level = 0;
        }
    }

    /// <summary>
    /// Same shape as DenominationLevel, with a Status flag per entry instead of a level. The list
    /// is likewise never null after construction.
    /// </summary>
    public class DenominationStatus
    {
        [Required]
        public List<SetDenominationStatus> Denominations { get; set; }

        public DenominationStatus()
        {
            Denominations = new List<SetDenominationStatus>();
        }
    }

    public class SetDenominationStatus
    {
        public string Currency { get; set; }
        public int Value { get; set; }
        public bool Status { get; set; }

        public SetDenominationStatus()
        {
            Currency = "";
            Value = 0;
            Status = false;
        }
    }

    public class DeviceConfig
    {
        public bool IsConfigured { get; set; }
        public string Language { get; set; }
        public string Name { get; set; }
        public bool UseImperialSystem { get; set; }
        public string DateTimeFormat { get; set; }
        public int CashboxValueNotification { get; set; }
        public int RoundChangeAmount { get; set; }
        public string Timezone { get; set; }
        public bool LockNotDispensableAmount { get; set; }
        public bool LockDeviceAlmostEmpty { get; set; }
        public bool ManageSmallCoin { get; set; }
        public bool HideDisplaySensitiveData { get; set; }
        public int SilenceNotificationMinutes { get; set; }
        public bool AllowUnsafeApi { get; set; }
        public bool AlwaysOn { get; set; }
        public bool EmptyCashboxOnRemove { get; set; }
        public bool UseSolvanoCa { get; set; }
        /// <summary>
        /// Nullable, so a configuration can leave the capacity unset, and that stays
        /// distinguishable from an explicit 0.
        /// </summary>
        public int? NoteInletCapacity { get; set; }
    }

    public class Door
    {
        public bool Main { get; set; }
        public bool Drawer { get; set; }
    }

    /// <summary>
    /// Nested in ReportFilter as Operations, with one boolean per operation kind.
    /// </summary>
    public class OperationList
    {
        public bool Refill { get; set; }
        public bool Withdrawal { get; set; }
        public bool Payment { get; set; }
        public bool Empty { get; set; }
        public bool Empty_Coins { get; set; }
        public bool Empty_Notes { get; set; }
        public bool Float { get; set; }
        public bool Float_Coins { get; set; }
        public bool Float_Notes { get; set; }
        public bool Cashbox { get; set; }
        public bool Cashbox_Coins { get; set; }
        public bool Cashbox_Notes { get; set; }
        public bool Withdrawal_Denominations { get; set; }
        public bool Change_Denominations { get; set; }
        public bool Correct_Level { get; set; }
        public bool Deposit { get; set; }
        public bool Service { get; set; }
        public bool Empty_Disappeared { get; set; }
        public bool Register_Closure { get; set; }
    }

    public class ReportFilter
    {
        public int UserId { get; set; }
        /// <summary>
        /// Start and end times are kept as strings, and nothing in these types parses or checks
        /// their format.
        /// </summary>
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public OperationList Operations { get; set; }
    }

    public class SetLevels : Transaction
    {
        /// <summary>
        /// The JsonProperty attribute binds this list from the lowercase key denominations.
        /// </summary>
        [Required]
        [JsonProperty("denominations")]
        public List<Denomination> Denominations { get; set; }
    }

    public class StartPayment : Transaction
    {
        /// <summary>
        /// TransactionController rejects a negative Amount or TipsAmount with code 2, but zero
        /// passes that check.
        /// </summary>
        public int Amount { get; set; }
        public bool QueueAllowed { get; set; }
        public int Timeout { get; set; }
        public bool TipsEnabled { get; set; }
        public int TipsAmount { get; set; }
        public bool AllowExternalCancel { get; set; }
        public string CustomDisplayMessage { get; set; }
    }

    /// <summary>
    /// Base type for the requests above. Reason and Reference may arrive null, and the controllers
    /// replace null with an empty string before calling the device.
    /// </summary>
    public class Transaction
    {
        public int TransactionId { get; set; }
        public string Reason { get; set; }
        public string Reference { get; set; }
    }

    public class TrustedModeSetter
    {
        public bool Enabled { get; set; }
    }

    public class UserId
    {
        public int Id { get; set; }
    }

    public class Utente
    {
        /// <summary>
        /// The login handler reads only Username and Password from this type.
        /// </summary>
        public int? Id { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string RememberMe { get; set; }
    }

    public class Withdrawal : Transaction
    {
        /// <summary>
        /// Nullable so that [Required] can tell a missing amount from 0. The withdrawal handler
        /// still falls back to 0 if a null gets through.
        /// </summary>
        [Required]
        public int? Amount { get; set; }
    }
}
