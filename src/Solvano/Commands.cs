/*
 * Holds the request paths of the device interface as public string fields, grouped by their first
 * path segment: transaction, device, utility, device and denomination settings, user, display,
 * report, OS update, log and door. Each value begins with a slash and has no host or query string,
 * so it has to be joined to a base address before use. The fields are instance fields rather than
 * constants, so callers need a Commands instance, and any path can be reassigned at runtime.
 */
namespace VALVAVO.Solvano
{
    public class Commands
    {
        /// <summary>
        /// Transaction paths, mostly Start operations; refill, payment, change and deposit also
        /// have Stop, Cancel or Commit partners, and empty, float and cashbox-empty each come in
        /// All, Coins and Notes variants.
        /// </summary>
        public string start_refill = "/transaction/StartRefill";
        public string stop_refill = "/transaction/StopRefill";
        public string start_payment = "/transaction/StartPayment";
        public string cancel_payment = "/transaction/CancelPayment";
        public string commit_payment = "/transaction/CommitPayment";
        public string start_withdrawal = "/transaction/StartWithdrawal";
        public string start_empty_all = "/transaction/StartEmptyAll";
        public string start_empty_coins = "/transaction/StartEmptyCoins";
        public string start_empty_notes = "/transaction/StartEmptyNotes";
        public string start_float_all = "/transaction/StartFloatAll";
        public string start_float_coins = "/transaction/StartFloatCoins";
        public string start_float_notes = "/transaction/StartFloatNotes";
        public string start_empty_cashbox_all = "/transaction/StartEmptyCashboxAll";
        public string start_empty_cashbox_coins = "/transaction/StartEmptyCashboxCoins";
        public string start_empty_cashbox_notes = "/transaction/StartEmptyCashboxNotes";
        public string start_withdrawal_denominations = "/transaction/StartWithdrawalDenominations";
        public string start_change_denominations = "/transaction/StartChangeDenominations";
        public string cancel_change = "/transaction/CancelChange";
        public string start_deposit = "/transaction/StartDeposit";
        public string stop_deposit = "/transaction/StopDeposit";
        public string start_register_closure = "/transaction/StartRegisterClosure";

        /// <summary>
        /// Read-only device queries: stock levels, the active and last transaction, and device
        /// information.
        /// </summary>
        public string all_levels = "/device/AllLevels";
        public string active_transaction = "/device/ActiveTransaction";
        public string last_transaction = "/device/LastTransaction";
        public string get_device_info = "/device/GetDeviceInfo";

        /// <summary>
        /// The utility group has only Reboot and Poweroff.
        /// </summary>
        public string reboot = "/utility/Reboot";
        public string poweroff = "/utility/Poweroff";

        /// <summary>
        /// GetConfig/SetConfig and GetTrustedModeStatus/SetTrustedMode form get-set pairs, while
        /// StartParking has no partner.
        /// </summary>
        public string get_device_config = "/settings/device/GetConfig";
        public string set_device_config = "/settings/device/SetConfig";
        public string start_parking = "/settings/device/StartParking";
        public string get_trusted_mode_status = "/settings/device/GetTrustedModeStatus";
        public string set_trusted_mode = "/settings/device/SetTrustedMode";

        /// <summary>
        /// Denomination settings come as coin and note twins: status has Get and Set, and float
        /// levels have GetSettable and Set.
        /// </summary>
        public string get_coin_denomination_status = "/settings/denomination/GetCoinDenominationStatus";
        public string set_coin_denomination_status = "/settings/denomination/SetCoinDenominationStatus";
        public string get_note_denomination_status = "/settings/denomination/GetNoteDenominationStatus";
        public string set_note_denomination_status = "/settings/denomination/SetNoteDenominationStatus";
        public string get_settable_float_level_coins = "/settings/denomination/GetSettableFloatLevelCoins";
        public string get_settable_float_level_notes = "/settings/denomination/GetSettableFloatLevelNotes";
        public string set_float_level_coins = "/settings/denomination/SetFloatLevelCoins";
        public string set_float_level_notes = "/settings/denomination/SetFloatLevelNotes";

        /// <summary>
        /// Maximum levels follow the same coin and note GetSettable and Set pattern as the float
        /// levels above.
        /// </summary>
        public string get_settable_max_level_coins = "/settings/denomination/GetSettableMaxLevelCoins";
        public string get_settable_max_level_notes = "/settings/denomination/GetSettableMaxLevelNotes";
        public string set_max_level_coins = "/settings/denomination/SetMaxLevelCoins";
        public string set_max_level_notes = "/settings/denomination/SetMaxLevelNotes";

        /// <summary>
        /// User paths: Login, RenewToken and Details.
        /// </summary>
        public string user_login = "/user/Login";
        public string user_renew_token = "/user/RenewToken";
        public string user_details = "/user/Details";

        /// <summary>
        /// Display paths: Show, Clear and Status.
        /// </summary>
        public string display_show = "/display/Show";
        public string display_clear = "/display/Clear";
        public string display_status = "/display/Status";

        /// <summary>
        /// The last transaction can be read from two paths, this report one and
        /// /device/LastTransaction above; countability has both Get and Reset.
        /// </summary>
        public string report_get_transactions = "/report/GetTransactions";
        public string report_get_last_transaction = "/report/GetLastTransaction";
        public string report_get_transaction = "/report/GetTransaction";
        public string report_reset_countability = "/report/ResetCountability";
        public string report_get_countability = "/report/GetCountability";

        /// <summary>
        /// OS update paths cover status, check, download and install.
        /// </summary>
        public string update_os_get_update_status = "/update/OS/GetUpdateStatus";
        public string update_os_check_update = "/update/OS/CheckUpdate";
        public string update_os_download_update = "/update/OS/DownloadUpdate";
        public string update_os_install_update = "/update/OS/InstallUpdate";

        /// <summary>
        /// The log group has a single Download path.
        /// </summary>
        public string log_download = "/log/Download";

        /// <summary>
        /// Door paths: Status, Available and Open.
        /// </summary>
        public string door_status = "/door/Status";
        public string door_available = "/door/Available";
        public string door_open = "/door/Open";
    }
}
