/*
 * Maps each public static property to one entry of the embedded string table named
 * XF_BrileRix.Resources.StringResources, using a key that repeats the property's name. Every
 * getter goes through the lazily built ResourceManager and passes the shared resourceCulture
 * field. One assignment to Culture therefore redirects every later read across the class, while a
 * null culture leaves the choice to the calling thread's UI culture. Nothing is cached per
 * property: each read asks the manager again, which walks the culture chain and returns null when
 * no set holds the key. Besides these two static fields the class keeps no state.
 */
namespace XF_BrileRix.Resources {
    /// <summary>
    ///   Strongly-typed and parameterized string resources.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class StringResources {
        
        /// <summary>
        /// Built on the first read of ResourceManager and reused by every later read. It stays null
        /// until then, and no member clears or replaces it, so the base name and assembly stay
        /// fixed for the rest of the run.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Culture passed to every GetString call in the class. It is null by default, which makes
        /// the manager use the current thread's CurrentUICulture at the moment of each read; only
        /// the Culture setter changes it.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// Internal and empty: every member is static, so no instance is needed, and code outside
        /// this assembly cannot create one.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal StringResources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Nothing is loaded until the first string is requested. Constructing the manager
                // opens no resources yet; each culture's resource set is found and loaded on the
                // first GetString for that culture.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must equal the manifest name of the embedded resources in this
                    // assembly, and satellite assemblies for other cultures are searched relative
                    // to it. If the name matches nothing, construction still succeeds and the
                    // failure appears later as MissingManifestResourceException from the first
                    // GetString.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("XF_BrileRix.Resources.StringResources", typeof(StringResources).Assembly);
                    // Assigned only after construction completes, so the field never holds a
                    // half-built manager; this instance is what this read and later reads hand
                    // back.
                    resourceMan = temp;
                }
                // Every property getter reaches the table through this accessor, so it is the
                // single place where the base name and assembly are bound.
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                // Returns whatever was last assigned, including null; when it is null it does not
                // report which culture GetString will actually resolve to.
                return resourceCulture;
            }
            set {
                // Takes effect on the next property read, not on text already fetched, so strings
                // held by callers keep the old culture. For example, with fr-CA assigned, a read
                // first tries an fr-CA set, then fr, then the neutral set in this assembly, and
                // takes the first that holds the key. Assigning null hands the choice back to the
                // thread's UI culture.
                resourceCulture = value;
            }
        }
        
        /// <summary>
        /// The key literal and the property name are the same text, and the key is matched exactly
        /// and case-sensitively by default. GetString returns the value from the first culture in
        /// the fallback chain that contains the key, or null if none does. If the entry exists but
        /// is not a string, it throws InvalidOperationException.
        /// </summary>
        public static string ActivateNFC {
            get {
                return ResourceManager.GetString("ActivateNFC", resourceCulture);
            }
        }
        
        /// <summary>
        /// Lookup uses the whole key, not a prefix, so this entry and ActivateNFC resolve
        /// independently; finding one in a culture says nothing about the other.
        /// </summary>
        public static string ActivateNFCInSettings {
            get {
                // Repeated reads do not reparse the resources: the manager keeps each culture's
                // resource set after its first use, so this call costs a lookup, not a load.
                return ResourceManager.GetString("ActivateNFCInSettings", resourceCulture);
            }
        }
        
        /// <summary>
        /// Takes no arguments and does no formatting; the stored text comes back unchanged, and any
        /// placeholders in it are left for the caller to fill.
        /// </summary>
        public static string AddAdminImeiErrorText {
            get {
                return ResourceManager.GetString("AddAdminImeiErrorText", resourceCulture);
            }
        }
        
        public static string AddExistingFingerprintReaderDeviceButton {
            get {
                return ResourceManager.GetString("AddExistingFingerprintReaderDeviceButton", resourceCulture);
            }
        }
        
        /// <summary>
        /// Fetched separately from AddExistingFingerprintReaderDeviceButton. If only that entry is
        /// translated for a culture, this one falls back on its own, so a button and its sub label
        /// can come back in different languages.
        /// </summary>
        public static string AddExistingFingerprintReaderDeviceButtonSubLabel {
            get {
                return ResourceManager.GetString("AddExistingFingerprintReaderDeviceButtonSubLabel", resourceCulture);
            }
        }
        
        public static string AddExistingFingerprintReaderManuallyButton {
            get {
                return ResourceManager.GetString("AddExistingFingerprintReaderManuallyButton", resourceCulture);
            }
        }
        
        /// <summary>
        /// Declared apart from the other Add entries; where a property sits in the class has no
        /// effect on lookup, which depends only on the key literal.
        /// </summary>
        public static string AddExistingBrilerixDeviceForOpen {
            get {
                return ResourceManager.GetString("AddExistingBrilerixDeviceForOpen", resourceCulture);
            }
        }
        
        /// <summary>
        /// A title and its body, AddExistingBrilerixDeviceForOpen, are two separate reads. Each
        /// read takes resourceCulture anew, so if Culture changes between them the title and body
        /// come from different cultures.
        /// </summary>
        public static string AddExistingBrilerixDeviceForOpenTitle {
            get {
                return ResourceManager.GetString("AddExistingBrilerixDeviceForOpenTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// AddFingerprintHelpLongText and AddFingerprintHelpText are distinct keys, and neither is
        /// derived from the other. A missing long form yields null, not the short text.
        /// </summary>
        public static string AddFingerprintHelpLongText {
            get {
                return ResourceManager.GetString("AddFingerprintHelpLongText", resourceCulture);
            }
        }
        
        public static string AddFingerprintHelpText {
            get {
                return ResourceManager.GetString("AddFingerprintHelpText", resourceCulture);
            }
        }
        
        public static string AddNewFingerprintButton {
            get {
                return ResourceManager.GetString("AddNewFingerprintButton", resourceCulture);
            }
        }
        
        public static string AddNewFingerprintReaderDeviceButton {
            get {
                return ResourceManager.GetString("AddNewFingerprintReaderDeviceButton", resourceCulture);
            }
        }
        
        public static string AddNewFingerprintReaderDeviceButtonSubLabel {
            get {
                return ResourceManager.GetString("AddNewFingerprintReaderDeviceButtonSubLabel", resourceCulture);
            }
        }
        
        public static string AddNewFingerprintReaderDeviceTitle {
            get {
                return ResourceManager.GetString("AddNewFingerprintReaderDeviceTitle", resourceCulture);
            }
        }
        
        public static string AddNewUserButton {
            get {
                return ResourceManager.GetString("AddNewUserButton", resourceCulture);
            }
        }
        
        public static string AddNfcDeviceHelpText {
            get {
                return ResourceManager.GetString("AddNfcDeviceHelpText", resourceCulture);
            }
        }
        
        public static string AddNumpadCodeHelpText {
            get {
                return ResourceManager.GetString("AddNumpadCodeHelpText", resourceCulture);
            }
        }
        
        public static string AdminDeviceListTitle {
            get {
                return ResourceManager.GetString("AdminDeviceListTitle", resourceCulture);
            }
        }
        
        public static string AdminFingerDeleteHelpText {
            get {
                return ResourceManager.GetString("AdminFingerDeleteHelpText", resourceCulture);
            }
        }
        
        /// <summary>
        /// The AdminMenu entries are plain getters with no shared grouping. Adding a menu entry
        /// means adding both a resource entry and a property whose key literal matches it.
        /// </summary>
        public static string AdminMenuEventHistory {
            get {
                return ResourceManager.GetString("AdminMenuEventHistory", resourceCulture);
            }
        }
        
        public static string AdminMenuSettings {
            get {
                return ResourceManager.GetString("AdminMenuSettings", resourceCulture);
            }
        }
        
        public static string AdminMenuTimers {
            get {
                return ResourceManager.GetString("AdminMenuTimers", resourceCulture);
            }
        }
        
        public static string AdminMenuUsers {
            get {
                return ResourceManager.GetString("AdminMenuUsers", resourceCulture);
            }
        }
        
        /// <summary>
        /// No count is passed in; the getter returns only the stored text, and inserting a number
        /// is left to the caller.
        /// </summary>
        public static string AdminMenuUsersCount {
            get {
                return ResourceManager.GetString("AdminMenuUsersCount", resourceCulture);
            }
        }
        
        public static string AdvancedSettingsButton {
            get {
                return ResourceManager.GetString("AdvancedSettingsButton", resourceCulture);
            }
        }
        
        public static string AlertTimerDeleteConfirm {
            get {
                return ResourceManager.GetString("AlertTimerDeleteConfirm", resourceCulture);
            }
        }
        
        public static string AlertTimerExists {
            get {
                return ResourceManager.GetString("AlertTimerExists", resourceCulture);
            }
        }
        
        public static string AlertTimerNameRequired {
            get {
                return ResourceManager.GetString("AlertTimerNameRequired", resourceCulture);
            }
        }
        
        public static string AssignFPSelectFingerHelpText {
            get {
                return ResourceManager.GetString("AssignFPSelectFingerHelpText", resourceCulture);
            }
        }
        
        public static string AssignItemToUserButtonText {
            get {
                return ResourceManager.GetString("AssignItemToUserButtonText", resourceCulture);
            }
        }
        
        public static string AssignTimersToUserHelpText {
            get {
                return ResourceManager.GetString("AssignTimersToUserHelpText", resourceCulture);
            }
        }
        
        public static string AssignUsersToTimerHelpText {
            get {
                return ResourceManager.GetString("AssignUsersToTimerHelpText", resourceCulture);
            }
        }
        
        public static string BellKeySettingLabel {
            get {
                return ResourceManager.GetString("BellKeySettingLabel", resourceCulture);
            }
        }
        
        /// <summary>
        /// Text1 and Text2 are independent lookups. Either can be null on its own, so code that
        /// joins them loses only the missing part.
        /// </summary>
        public static string BleDeviceNotInRangeText1 {
            get {
                return ResourceManager.GetString("BleDeviceNotInRangeText1", resourceCulture);
            }
        }
        
        public static string BleDeviceNotInRangeText2 {
            get {
                return ResourceManager.GetString("BleDeviceNotInRangeText2", resourceCulture);
            }
        }
        
        public static string BtPairingEnterPassword {
            get {
                return ResourceManager.GetString("BtPairingEnterPassword", resourceCulture);
            }
        }
        
        public static string BtPairingFailed {
            get {
                return ResourceManager.GetString("BtPairingFailed", resourceCulture);
            }
        }
        
        public static string BtPairingFailedDetails {
            get {
                return ResourceManager.GetString("BtPairingFailedDetails", resourceCulture);
            }
        }
        
        public static string BtPairingTitle {
            get {
                return ResourceManager.GetString("BtPairingTitle", resourceCulture);
            }
        }
        
        public static string ButtonConnectText {
            get {
                return ResourceManager.GetString("ButtonConnectText", resourceCulture);
            }
        }
        
        public static string ButtonRemoveReaderText {
            get {
                return ResourceManager.GetString("ButtonRemoveReaderText", resourceCulture);
            }
        }
        
        public static string ButtonRenameText {
            get {
                return ResourceManager.GetString("ButtonRenameText", resourceCulture);
            }
        }
        
        public static string ButtonShowPasswordText {
            get {
                return ResourceManager.GetString("ButtonShowPasswordText", resourceCulture);
            }
        }
        
        public static string BuzzerBeepVolumeLabel {
            get {
                return ResourceManager.GetString("BuzzerBeepVolumeLabel", resourceCulture);
            }
        }
        
        public static string ChangeLogButton {
            get {
                return ResourceManager.GetString("ChangeLogButton", resourceCulture);
            }
        }
        
        public static string ChangePhotoText {
            get {
                return ResourceManager.GetString("ChangePhotoText", resourceCulture);
            }
        }
        
        public static string CloseInProgress {
            get {
                return ResourceManager.GetString("CloseInProgress", resourceCulture);
            }
        }
        
        public static string ConnectingToDeviceText {
            get {
                return ResourceManager.GetString("ConnectingToDeviceText", resourceCulture);
            }
        }
        
        public static string CurrentDeviceDateLabel {
            get {
                return ResourceManager.GetString("CurrentDeviceDateLabel", resourceCulture);
            }
        }
        
        /// <summary>
        /// Takes no input and reads only the resource table, so by itself it cannot include a
        /// version number.
        /// </summary>
        public static string CurrentFirmwareVersion {
            get {
                return ResourceManager.GetString("CurrentFirmwareVersion", resourceCulture);
            }
        }
        
        public static string DaysOfWeekLabel {
            get {
                return ResourceManager.GetString("DaysOfWeekLabel", resourceCulture);
            }
        }
        
        /// <summary>
        /// One of three numbered parts, each read under its own key. The digits are only part of
        /// the key text: nothing here iterates over the parts or checks that all of them exist.
        /// </summary>
        public static string DefaultLedTimerWarning1 {
            get {
                return ResourceManager.GetString("DefaultLedTimerWarning1", resourceCulture);
            }
        }
        
        public static string DefaultLedTimerWarning2 {
            get {
                return ResourceManager.GetString("DefaultLedTimerWarning2", resourceCulture);
            }
        }
        
        public static string DefaultLedTimerWarning3 {
            get {
                return ResourceManager.GetString("DefaultLedTimerWarning3", resourceCulture);
            }
        }
        
        /// <summary>
        /// Only part 2 has an Auto form in this class; parts 1 and 3 exist only as
        /// DefaultLedTimerWarning1 and DefaultLedTimerWarning3.
        /// </summary>
        public static string DefaultLedTimerWarningAuto2 {
            get {
                return ResourceManager.GetString("DefaultLedTimerWarningAuto2", resourceCulture);
            }
        }
        
        public static string DeleteAdminUserWarningText {
            get {
                return ResourceManager.GetString("DeleteAdminUserWarningText", resourceCulture);
            }
        }
        
        public static string DeleteFingerprint {
            get {
                return ResourceManager.GetString("DeleteFingerprint", resourceCulture);
            }
        }
        
        /// <summary>
        /// The delete confirmation keys for fingerprint, keycode, NFC and user are separate
        /// entries. None falls back to another, so each needs its own translation in every culture.
        /// </summary>
        public static string DeleteFingerprintConfirmText {
            get {
                return ResourceManager.GetString("DeleteFingerprintConfirmText", resourceCulture);
            }
        }
        
        public static string DeleteKeycodeConfirmText {
            get {
                return ResourceManager.GetString("DeleteKeycodeConfirmText", resourceCulture);
            }
        }
        
        public static string DeleteNfcConfirmText {
            get {
                return ResourceManager.GetString("DeleteNfcConfirmText", resourceCulture);
            }
        }
        
        public static string DeleteUserConfirmationText {
            get {
                return ResourceManager.GetString("DeleteUserConfirmationText", resourceCulture);
            }
        }
        
        public static string DemoModeSwitch {
            get {
                return ResourceManager.GetString("DemoModeSwitch", resourceCulture);
            }
        }
        
        public static string DeviceAdminButton {
            get {
                return ResourceManager.GetString("DeviceAdminButton", resourceCulture);
            }
        }
        
        public static string DeviceInformationTitleText {
            get {
                return ResourceManager.GetString("DeviceInformationTitleText", resourceCulture);
            }
        }
        
        public static string DeviceNamePlaceholderText {
            get {
                return ResourceManager.GetString("DeviceNamePlaceholderText", resourceCulture);
            }
        }
        
        public static string DeviceNameRequired {
            get {
                return ResourceManager.GetString("DeviceNameRequired", resourceCulture);
            }
        }
        
        public static string DevicePasskeyDialogError {
            get {
                return ResourceManager.GetString("DevicePasskeyDialogError", resourceCulture);
            }
        }
        
        public static string DevicePasskeyDialogText {
            get {
                return ResourceManager.GetString("DevicePasskeyDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        /// A separate key from DevicePasskeyDialogText. This class never chooses between the old
        /// and current wording; it returns only the key that is asked for.
        /// </summary>
        public static string DevicePasskeyOldDialogText {
            get {
                return ResourceManager.GetString("DevicePasskeyOldDialogText", resourceCulture);
            }
        }
        
        public static string DevicePasswordChangedErrorToast {
            get {
                return ResourceManager.GetString("DevicePasswordChangedErrorToast", resourceCulture);
            }
        }
        
        public static string DevicePasswordChangedSuccess {
            get {
                return ResourceManager.GetString("DevicePasswordChangedSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key is spelled Inprogress with a lowercase p, unlike the InProgress keys elsewhere.
        /// Under the default case-sensitive lookup the resource entry must use this exact casing.
        /// </summary>
        public static string DevicePasswordChangeInprogress {
            get {
                return ResourceManager.GetString("DevicePasswordChangeInprogress", resourceCulture);
            }
        }
        
        public static string DeviceRemoveConfirmText {
            get {
                return ResourceManager.GetString("DeviceRemoveConfirmText", resourceCulture);
            }
        }
        
        public static string DeviceRenamedSuccess {
            get {
                return ResourceManager.GetString("DeviceRenamedSuccess", resourceCulture);
            }
        }
        
        public static string DeviceRenameTitleText {
            get {
                return ResourceManager.GetString("DeviceRenameTitleText", resourceCulture);
            }
        }
        
        public static string DeviceScanNoDevicesFound {
            get {
                return ResourceManager.GetString("DeviceScanNoDevicesFound", resourceCulture);
            }
        }
        
        public static string DeviceSearchTitleText {
            get {
                return ResourceManager.GetString("DeviceSearchTitleText", resourceCulture);
            }
        }
        
        public static string DeviceTimeLabel {
            get {
                return ResourceManager.GetString("DeviceTimeLabel", resourceCulture);
            }
        }
        
        /// <summary>
        /// Captions are resolved when read, so a dialog built before a Culture change keeps its old
        /// caption until it reads this property again.
        /// </summary>
        public static string DialogButtonOKText {
            get {
                return ResourceManager.GetString("DialogButtonOKText", resourceCulture);
            }
        }
        
        public static string DialogCancelButtonText {
            get {
                return ResourceManager.GetString("DialogCancelButtonText", resourceCulture);
            }
        }
        
        public static string DialogChangeSSIDText {
            get {
                return ResourceManager.GetString("DialogChangeSSIDText", resourceCulture);
            }
        }
        
        public static string DialogCloseButtonText {
            get {
                return ResourceManager.GetString("DialogCloseButtonText", resourceCulture);
            }
        }
        
        public static string DialogConfigureWifiGW {
            get {
                return ResourceManager.GetString("DialogConfigureWifiGW", resourceCulture);
            }
        }
        
        public static string DialogConfirmButtonText {
            get {
                return ResourceManager.GetString("DialogConfirmButtonText", resourceCulture);
            }
        }
        
        public static string DialogMoveButtonText {
            get {
                return ResourceManager.GetString("DialogMoveButtonText", resourceCulture);
            }
        }
        
        public static string DialogPasskeyTitle {
            get {
                return ResourceManager.GetString("DialogPasskeyTitle", resourceCulture);
            }
        }
        
        public static string DialogRetryButtonText {
            get {
                return ResourceManager.GetString("DialogRetryButtonText", resourceCulture);
            }
        }
        
        public static string DialogSelectUserToAssignTitle {
            get {
                return ResourceManager.GetString("DialogSelectUserToAssignTitle", resourceCulture);
            }
        }
        
        public static string DialogUserTimerNotPossibleWithoutAuth {
            get {
                return ResourceManager.GetString("DialogUserTimerNotPossibleWithoutAuth", resourceCulture);
            }
        }
        
        public static string DialogWarningTitle {
            get {
                return ResourceManager.GetString("DialogWarningTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// DisabledLabel and EnabledLabel are two unrelated keys; no boolean is taken here to pick
        /// one.
        /// </summary>
        public static string DisabledLabel {
            get {
                return ResourceManager.GetString("DisabledLabel", resourceCulture);
            }
        }
        
        public static string DoorOpenedSuccessText {
            get {
                return ResourceManager.GetString("DoorOpenedSuccessText", resourceCulture);
            }
        }
        
        public static string DoorOpenInProgressText {
            get {
                return ResourceManager.GetString("DoorOpenInProgressText", resourceCulture);
            }
        }
        
        public static string DoorOpenNoPermission {
            get {
                return ResourceManager.GetString("DoorOpenNoPermission", resourceCulture);
            }
        }
        
        public static string DoorOpenTitleText {
            get {
                return ResourceManager.GetString("DoorOpenTitleText", resourceCulture);
            }
        }
        
        /// <summary>
        /// No minute value is passed in or formatted; the getter returns only the stored text.
        /// </summary>
        public static string DurationMinutesLabel {
            get {
                return ResourceManager.GetString("DurationMinutesLabel", resourceCulture);
            }
        }
        
        public static string EditFingerprint {
            get {
                return ResourceManager.GetString("EditFingerprint", resourceCulture);
            }
        }
        
        public static string EnabledLabel {
            get {
                return ResourceManager.GetString("EnabledLabel", resourceCulture);
            }
        }
        
        public static string EnrollAdminFPText {
            get {
                return ResourceManager.GetString("EnrollAdminFPText", resourceCulture);
            }
        }
        
        public static string EnrollBTPhoneInProgressHelp {
            get {
                return ResourceManager.GetString("EnrollBTPhoneInProgressHelp", resourceCulture);
            }
        }
        
        public static string EnrollFingerprintFailed {
            get {
                return ResourceManager.GetString("EnrollFingerprintFailed", resourceCulture);
            }
        }
        
        public static string EnrollFingerprintInProgressHelp {
            get {
                return ResourceManager.GetString("EnrollFingerprintInProgressHelp", resourceCulture);
            }
        }
        
        public static string EnrollFingerprintInProgressTitle {
            get {
                return ResourceManager.GetString("EnrollFingerprintInProgressTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// The step keys start at Step2; this class has no EnrollFingerprintProgressHelpStep1
        /// property.
        /// </summary>
        public static string EnrollFingerprintProgressHelpStep2 {
            get {
                return ResourceManager.GetString("EnrollFingerprintProgressHelpStep2", resourceCulture);
            }
        }
        
        public static string EnrollFingerprintProgressHelpStep3 {
            get {
                return ResourceManager.GetString("EnrollFingerprintProgressHelpStep3", resourceCulture);
            }
        }
        
        public static string EnrollFingerprintSuccess {
            get {
                return ResourceManager.GetString("EnrollFingerprintSuccess", resourceCulture);
            }
        }
        
        public static string EnrollIsCanceled {
            get {
                return ResourceManager.GetString("EnrollIsCanceled", resourceCulture);
            }
        }
        
        public static string EnrollKeycodeFailed {
            get {
                return ResourceManager.GetString("EnrollKeycodeFailed", resourceCulture);
            }
        }
        
        public static string EnrollKeycodeInProgressHelp {
            get {
                return ResourceManager.GetString("EnrollKeycodeInProgressHelp", resourceCulture);
            }
        }
        
        public static string EnrollKeycodeInProgressTitle {
            get {
                return ResourceManager.GetString("EnrollKeycodeInProgressTitle", resourceCulture);
            }
        }
        
        public static string EnrollKeycodeSuccess {
            get {
                return ResourceManager.GetString("EnrollKeycodeSuccess", resourceCulture);
            }
        }
        
        public static string EnrollNfcFailed {
            get {
                return ResourceManager.GetString("EnrollNfcFailed", resourceCulture);
            }
        }
        
        public static string EnrollNfcInProgressHelp {
            get {
                return ResourceManager.GetString("EnrollNfcInProgressHelp", resourceCulture);
            }
        }
        
        public static string EnrollNfcInProgressTitle {
            get {
                return ResourceManager.GetString("EnrollNfcInProgressTitle", resourceCulture);
            }
        }
        
        public static string EnrollNfcSuccess {
            get {
                return ResourceManager.GetString("EnrollNfcSuccess", resourceCulture);
            }
        }
        
        public static string EnrollPhoneAlreadyEnrolledText {
            get {
                return ResourceManager.GetString("EnrollPhoneAlreadyEnrolledText", resourceCulture);
            }
        }
        
        public static string EnrollPhoneEnrolledSuccessText {
            get {
                return ResourceManager.GetString("EnrollPhoneEnrolledSuccessText", resourceCulture);
            }
        }
        
        public static string EnrollPhoneNotInEnrollingStateError {
            get {
                return ResourceManager.GetString("EnrollPhoneNotInEnrollingStateError", resourceCulture);
            }
        }
        
        public static string EnrollPhoneNotInEnrollingStateErrorTitle {
            get {
                return ResourceManager.GetString("EnrollPhoneNotInEnrollingStateErrorTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// Its own key, not a variant resolved from EnrollPhoneNotInEnrollingStateError; the class
        /// never chooses between the two.
        /// </summary>
        public static string EnrollPhoneNotInEnrollingStateSoloUnitError {
            get {
                return ResourceManager.GetString("EnrollPhoneNotInEnrollingStateSoloUnitError", resourceCulture);
            }
        }
        
        public static string EnterNewNumcodeLengthTitle {
            get {
                return ResourceManager.GetString("EnterNewNumcodeLengthTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// No length is checked or inserted by this getter; it only returns text.
        /// </summary>
        public static string EnterNewNumcodeLengthWarning {
            get {
                return ResourceManager.GetString("EnterNewNumcodeLengthWarning", resourceCulture);
            }
        }
        
        public static string EnterUsernameText {
            get {
                return ResourceManager.GetString("EnterUsernameText", resourceCulture);
            }
        }
        
        public static string ErrorTextLabel {
            get {
                return ResourceManager.GetString("ErrorTextLabel", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key literal has to match the resource entry character for character. Renaming either
        /// the literal or the entry on its own makes this return null.
        /// </summary>
        public static string EventUnsuccesfullText {
            get {
                return ResourceManager.GetString("EventUnsuccesfullText", resourceCulture);
            }
        }
        
        public static string FarChangeDetails {
            get {
                return ResourceManager.GetString("FarChangeDetails", resourceCulture);
            }
        }
        
        public static string FarChangeSubTitle {
            get {
                return ResourceManager.GetString("FarChangeSubTitle", resourceCulture);
            }
        }
        
        public static string FarChangeSuccessWarningDetails {
            get {
                return ResourceManager.GetString("FarChangeSuccessWarningDetails", resourceCulture);
            }
        }
        
        /// <summary>
        /// The title, sub title, details and warning details in the FarChange group are four
        /// separate reads, and each goes through the culture chain on its own.
        /// </summary>
        public static string FarChangeTitle {
            get {
                return ResourceManager.GetString("FarChangeTitle", resourceCulture);
            }
        }
        
        public static string FingerprintReaderDisconnected {
            get {
                return ResourceManager.GetString("FingerprintReaderDisconnected", resourceCulture);
            }
        }
        
        public static string FingerprintReaderLabel {
            get {
                return ResourceManager.GetString("FingerprintReaderLabel", resourceCulture);
            }
        }
        
        public static string FingerprintReaderLongLabel {
            get {
                return ResourceManager.GetString("FingerprintReaderLongLabel", resourceCulture);
            }
        }
        
        public static string FingerprintReaderOptionHelpText {
            get {
                return ResourceManager.GetString("FingerprintReaderOptionHelpText", resourceCulture);
            }
        }
        
        public static string FingersTitle {
            get {
                return ResourceManager.GetString("FingersTitle", resourceCulture);
            }
        }
        
        public static string FirmwareCheckUpgradeButtonText {
            get {
                return ResourceManager.GetString("FirmwareCheckUpgradeButtonText", resourceCulture);
            }
        }
        
        public static string FirmwareUpdateGWHelpText {
            get {
                return ResourceManager.GetString("FirmwareUpdateGWHelpText", resourceCulture);
            }
        }
        
        public static string FirmwareUpdateGWTitleText {
            get {
                return ResourceManager.GetString("FirmwareUpdateGWTitleText", resourceCulture);
            }
        }
        
        public static string FirmwareUpdateHelpText {
            get {
                return ResourceManager.GetString("FirmwareUpdateHelpText", resourceCulture);
            }
        }
        
        public static string FirmwareUpgradeButtonText {
            get {
                return ResourceManager.GetString("FirmwareUpgradeButtonText", resourceCulture);
            }
        }
        
        public static string FirmwareUpgradeDoneGWHelp {
            get {
                return ResourceManager.GetString("FirmwareUpgradeDoneGWHelp", resourceCulture);
            }
        }
        
        public static string FirmwareUpgradeDoneGWTitle {
            get {
                return ResourceManager.GetString("FirmwareUpgradeDoneGWTitle", resourceCulture);
            }
        }
        
        public static string FirmwareUpgradeDoneHelp {
            get {
                return ResourceManager.GetString("FirmwareUpgradeDoneHelp", resourceCulture);
            }
        }
        
        public static string FirmwareUpgradeDoneTitle {
            get {
                return ResourceManager.GetString("FirmwareUpgradeDoneTitle", resourceCulture);
            }
        }
        
        public static string FirmwareUpgradeErrorToast {
            get {
                return ResourceManager.GetString("FirmwareUpgradeErrorToast", resourceCulture);
            }
        }
        
        public static string FirmwareUpgradeFactoryResetRequiredHelp {
            get {
                return ResourceManager.GetString("FirmwareUpgradeFactoryResetRequiredHelp", resourceCulture);
            }
        }
        
        /// <summary>
        /// A separate key from FirmwareUpgradeFactoryResetRequiredHelp. If this entry is missing in
        /// every culture the result is null, not the unsuffixed text, because GetString never falls
        /// back from one key to another.
        /// </summary>
        public static string FirmwareUpgradeFactoryResetRequiredHelpBEP17 {
            get {
                return ResourceManager.GetString("FirmwareUpgradeFactoryResetRequiredHelpBEP17", resourceCulture);
            }
        }
        
        public static string FirmwareUpgradeInProgressGWTitle {
            get {
                return ResourceManager.GetString("FirmwareUpgradeInProgressGWTitle", resourceCulture);
            }
        }
        
        public static string FirmwareUpgradeInProgressHelp {
            get {
                return ResourceManager.GetString("FirmwareUpgradeInProgressHelp", resourceCulture);
            }
        }
        
        public static string FirmwareUpgradeInProgressTitle {
            get {
                return ResourceManager.GetString("FirmwareUpgradeInProgressTitle", resourceCulture);
            }
        }
        
        public static string FirmwareUpgradeRecommendedText {
            get {
                return ResourceManager.GetString("FirmwareUpgradeRecommendedText", resourceCulture);
            }
        }
        
        public static string FirmwareUpgradeSuccess {
            get {
                return ResourceManager.GetString("FirmwareUpgradeSuccess", resourceCulture);
            }
        }
        
        public static string FirmwareUpgradeTimeoutErrorToast {
            get {
                return ResourceManager.GetString("FirmwareUpgradeTimeoutErrorToast", resourceCulture);
            }
        }
        
        public static string FirmwareUpgradeUploadFinishedToast {
            get {
                return ResourceManager.GetString("FirmwareUpgradeUploadFinishedToast", resourceCulture);
            }
        }
        
        public static string FlyoutMenuExitAppTitle {
            get {
                return ResourceManager.GetString("FlyoutMenuExitAppTitle", resourceCulture);
            }
        }
        
        public static string FlyoutMenuWebStoreTitle {
            get {
                return ResourceManager.GetString("FlyoutMenuWebStoreTitle", resourceCulture);
            }
        }
        
        public static string FPBadExample {
            get {
                return ResourceManager.GetString("FPBadExample", resourceCulture);
            }
        }
        
        public static string FPClauseText {
            get {
                return ResourceManager.GetString("FPClauseText", resourceCulture);
            }
        }
        
        public static string FPGoodExample {
            get {
                return ResourceManager.GetString("FPGoodExample", resourceCulture);
            }
        }
        
        public static string FPLoadingFailedLabel {
            get {
                return ResourceManager.GetString("FPLoadingFailedLabel", resourceCulture);
            }
        }
        
        public static string FPLoadingInProgress {
            get {
                return ResourceManager.GetString("FPLoadingInProgress", resourceCulture);
            }
        }
        
        public static string FPPlaceFpOnSensorLabel {
            get {
                return ResourceManager.GetString("FPPlaceFpOnSensorLabel", resourceCulture);
            }
        }
        
        public static string FPStartHelpLabel {
            get {
                return ResourceManager.GetString("FPStartHelpLabel", resourceCulture);
            }
        }
        
        public static string FPTestFpButton {
            get {
                return ResourceManager.GetString("FPTestFpButton", resourceCulture);
            }
        }
        
        public static string FPYourFpLabel {
            get {
                return ResourceManager.GetString("FPYourFpLabel", resourceCulture);
            }
        }
        
        public static string FreeEntranceButton {
            get {
                return ResourceManager.GetString("FreeEntranceButton", resourceCulture);
            }
        }
        
        public static string FreeEntranceDetailsLabel {
            get {
                return ResourceManager.GetString("FreeEntranceDetailsLabel", resourceCulture);
            }
        }
        
        public static string FreeEntranceValidationWarning {
            get {
                return ResourceManager.GetString("FreeEntranceValidationWarning", resourceCulture);
            }
        }
        
        public static string FreeEntranceWarningText {
            get {
                return ResourceManager.GetString("FreeEntranceWarningText", resourceCulture);
            }
        }
        
        public static string FunctionNotAvailableOnMqtt {
            get {
                return ResourceManager.GetString("FunctionNotAvailableOnMqtt", resourceCulture);
            }
        }
        
        public static string GatewayBrokerConnectionInProgress {
            get {
                return ResourceManager.GetString("GatewayBrokerConnectionInProgress", resourceCulture);
            }
        }
        
        public static string GatewayComErrorDialog {
            get {
                return ResourceManager.GetString("GatewayComErrorDialog", resourceCulture);
            }
        }
        
        public static string GatewayCommErrorToast {
            get {
                return ResourceManager.GetString("GatewayCommErrorToast", resourceCulture);
            }
        }
        
        public static string GatewayConfiguredErrorLabel {
            get {
                return ResourceManager.GetString("GatewayConfiguredErrorLabel", resourceCulture);
            }
        }
        
        public static string GatewayConfiguredSuccessLabel {
            get {
                return ResourceManager.GetString("GatewayConfiguredSuccessLabel", resourceCulture);
            }
        }
        
        public static string GatewayConnectionErrorLabel {
            get {
                return ResourceManager.GetString("GatewayConnectionErrorLabel", resourceCulture);
            }
        }
        
        public static string GatewayMqttSettingsSavedToast {
            get {
                return ResourceManager.GetString("GatewayMqttSettingsSavedToast", resourceCulture);
            }
        }
        
        public static string GatewayMqttUsernameExistLabel {
            get {
                return ResourceManager.GetString("GatewayMqttUsernameExistLabel", resourceCulture);
            }
        }
        
        public static string GatewayOpenDoorOverMqtt {
            get {
                return ResourceManager.GetString("GatewayOpenDoorOverMqtt", resourceCulture);
            }
        }
        
        /// <summary>
        /// Relay 1 and relay 2 labels are fixed keys. No relay index is accepted here, so code
        /// handling a numbered relay must pick the property itself.
        /// </summary>
        public static string GatewayRelay1LabelText {
            get {
                return ResourceManager.GetString("GatewayRelay1LabelText", resourceCulture);
            }
        }
        
        public static string GatewayRelay2LabelText {
            get {
                return ResourceManager.GetString("GatewayRelay2LabelText", resourceCulture);
            }
        }
        
        public static string GatewayRelayNameLabel {
            get {
                return ResourceManager.GetString("GatewayRelayNameLabel", resourceCulture);
            }
        }
        
        public static string GatewayRelaySettingsTitle {
            get {
                return ResourceManager.GetString("GatewayRelaySettingsTitle", resourceCulture);
            }
        }
        
        public static string GatewaySettingsSavedToast {
            get {
                return ResourceManager.GetString("GatewaySettingsSavedToast", resourceCulture);
            }
        }
        
        public static string GatewaySettingsTitle {
            get {
                return ResourceManager.GetString("GatewaySettingsTitle", resourceCulture);
            }
        }
        
        public static string GatewayWifiPopupHelpText {
            get {
                return ResourceManager.GetString("GatewayWifiPopupHelpText", resourceCulture);
            }
        }
        
        public static string GatewayWifiPopupTitle {
            get {
                return ResourceManager.GetString("GatewayWifiPopupTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// Returned as a plain string, with no Uri parsing or validation. Because it is a resource,
        /// each culture can hold its own value, and the active culture decides which one comes
        /// back.
        /// </summary>
        public static string HelpFullManualPdfUrl {
            get {
                return ResourceManager.GetString("HelpFullManualPdfUrl", resourceCulture);
            }
        }
        
        public static string HelpPdfLabel_FullManual {
            get {
                return ResourceManager.GetString("HelpPdfLabel_FullManual", resourceCulture);
            }
        }
        
        public static string HelpTitleLabel {
            get {
                return ResourceManager.GetString("HelpTitleLabel", resourceCulture);
            }
        }
        
        public static string HelpVideoLabel_AddNfc {
            get {
                return ResourceManager.GetString("HelpVideoLabel_AddNfc", resourceCulture);
            }
        }
        
        public static string HelpVideoLabel_ConnectPhone {
            get {
                return ResourceManager.GetString("HelpVideoLabel_ConnectPhone", resourceCulture);
            }
        }
        
        public static string HelpVideoLabel_FirstUsage {
            get {
                return ResourceManager.GetString("HelpVideoLabel_FirstUsage", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Android and IPhone variants are separate keys. This class does not look at the
        /// running platform, so the caller must choose one.
        /// </summary>
        public static string HelpVideoLinkHash_AddNfcAndroid {
            get {
                return ResourceManager.GetString("HelpVideoLinkHash_AddNfcAndroid", resourceCulture);
            }
        }
        
        public static string HelpVideoLinkHash_AddNfcIPhone {
            get {
                return ResourceManager.GetString("HelpVideoLinkHash_AddNfcIPhone", resourceCulture);
            }
        }
        
        public static string HelpVideoLinkHash_ConnectPhone {
            get {
                return ResourceManager.GetString("HelpVideoLinkHash_ConnectPhone", resourceCulture);
            }
        }
        
        public static string HelpVideoLinkHash_FirstUsage {
            get {
                return ResourceManager.GetString("HelpVideoLinkHash_FirstUsage", resourceCulture);
            }
        }
        
        public static string HighText {
            get {
                return ResourceManager.GetString("HighText", resourceCulture);
            }
        }
        
        public static string BrilerixFingerprintDeviceLabel {
            get {
                return ResourceManager.GetString("BrilerixFingerprintDeviceLabel", resourceCulture);
            }
        }
        
        public static string InputPasswordPlaceholder {
            get {
                return ResourceManager.GetString("InputPasswordPlaceholder", resourceCulture);
            }
        }
        
        public static string IOModulControlUnitLabel {
            get {
                return ResourceManager.GetString("IOModulControlUnitLabel", resourceCulture);
            }
        }
        
        public static string KeyboardLightPowerLabel {
            get {
                return ResourceManager.GetString("KeyboardLightPowerLabel", resourceCulture);
            }
        }
        
        public static string KeycodeLengthLabel {
            get {
                return ResourceManager.GetString("KeycodeLengthLabel", resourceCulture);
            }
        }
        
        /// <summary>
        /// Written KeyCode with a capital C, while the other keycode keys use Keycode. The default
        /// lookup is case-sensitive, so the resource entry must use this exact casing.
        /// </summary>
        public static string KeyCodeRepetitionsError {
            get {
                return ResourceManager.GetString("KeyCodeRepetitionsError", resourceCulture);
            }
        }
        
        public static string KeySensitivity {
            get {
                return ResourceManager.GetString("KeySensitivity", resourceCulture);
            }
        }
        
        public static string KeySensitivityChangedPopupLabel {
            get {
                return ResourceManager.GetString("KeySensitivityChangedPopupLabel", resourceCulture);
            }
        }
        
        public static string LedLights {
            get {
                return ResourceManager.GetString("LedLights", resourceCulture);
            }
        }
        
        /// <summary>
        /// LED is in capitals here but Led in LedLights. Under the default case-sensitive lookup,
        /// each literal must match its own entry's casing exactly.
        /// </summary>
        public static string LEDTimerNameLabel {
            get {
                return ResourceManager.GetString("LEDTimerNameLabel", resourceCulture);
            }
        }
        
        public static string LightPowerExternalLabel {
            get {
                return ResourceManager.GetString("LightPowerExternalLabel", resourceCulture);
            }
        }
        
        public static string LightPowerInternalLabel {
            get {
                return ResourceManager.GetString("LightPowerInternalLabel", resourceCulture);
            }
        }
        
        public static string LightPowerMotor1Label {
            get {
                return ResourceManager.GetString("LightPowerMotor1Label", resourceCulture);
            }
        }
        
        public static string LightPowerMotor2Label {
            get {
                return ResourceManager.GetString("LightPowerMotor2Label", resourceCulture);
            }
        }
        
        public static string LoadingDataInProgress {
            get {
                return ResourceManager.GetString("LoadingDataInProgress", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Log entries return display text only; this class has no mapping from a log event
        /// code to any of these keys.
        /// </summary>
        public static string LogAdminAdd {
            get {
                return ResourceManager.GetString("LogAdminAdd", resourceCulture);
            }
        }
        
        public static string LogAuthenticationFailed {
            get {
                return ResourceManager.GetString("LogAuthenticationFailed", resourceCulture);
            }
        }
        
        public static string LogAuthenticationSuccess {
            get {
                return ResourceManager.GetString("LogAuthenticationSuccess", resourceCulture);
            }
        }
        
        public static string LogBtOFF {
            get {
                return ResourceManager.GetString("LogBtOFF", resourceCulture);
            }
        }
        
        public static string LogBtON {
            get {
                return ResourceManager.GetString("LogBtON", resourceCulture);
            }
        }
        
        public static string LogDeviceLocked {
            get {
                return ResourceManager.GetString("LogDeviceLocked", resourceCulture);
            }
        }
        
        public static string LogDeviceReboot {
            get {
                return ResourceManager.GetString("LogDeviceReboot", resourceCulture);
            }
        }
        
        public static string LogDoorlockOpen {
            get {
                return ResourceManager.GetString("LogDoorlockOpen", resourceCulture);
            }
        }
        
        public static string LogDoorlockRelayOpen {
            get {
                return ResourceManager.GetString("LogDoorlockRelayOpen", resourceCulture);
            }
        }
        
        public static string LogErrorAdminAdd {
            get {
                return ResourceManager.GetString("LogErrorAdminAdd", resourceCulture);
            }
        }
        
        public static string LogErrorFPC {
            get {
                return ResourceManager.GetString("LogErrorFPC", resourceCulture);
            }
        }
        
        public static string LogErrorFPSensor {
            get {
                return ResourceManager.GetString("LogErrorFPSensor", resourceCulture);
            }
        }
        
        public static string LogErrorGeneral {
            get {
                return ResourceManager.GetString("LogErrorGeneral", resourceCulture);
            }
        }
        
        public static string LogErrorIoModul {
            get {
                return ResourceManager.GetString("LogErrorIoModul", resourceCulture);
            }
        }
        
        public static string LogErrorMainModul {
            get {
                return ResourceManager.GetString("LogErrorMainModul", resourceCulture);
            }
        }
        
        public static string LogErrorNDEF {
            get {
                return ResourceManager.GetString("LogErrorNDEF", resourceCulture);
            }
        }
        
        public static string LogErrorPairing {
            get {
                return ResourceManager.GetString("LogErrorPairing", resourceCulture);
            }
        }
        
        public static string LogExternalSignal {
            get {
                return ResourceManager.GetString("LogExternalSignal", resourceCulture);
            }
        }
        
        public static string LogFactoryReset {
            get {
                return ResourceManager.GetString("LogFactoryReset", resourceCulture);
            }
        }
        
        public static string LogFactoryResetCorrupt {
            get {
                return ResourceManager.GetString("LogFactoryResetCorrupt", resourceCulture);
            }
        }
        
        public static string LogFPAdded {
            get {
                return ResourceManager.GetString("LogFPAdded", resourceCulture);
            }
        }
        
        public static string LogFPAssigned {
            get {
                return ResourceManager.GetString("LogFPAssigned", resourceCulture);
            }
        }
        
        public static string LogNfcAdded {
            get {
                return ResourceManager.GetString("LogNfcAdded", resourceCulture);
            }
        }
        
        public static string LogNfcAssigned {
            get {
                return ResourceManager.GetString("LogNfcAssigned", resourceCulture);
            }
        }
        
        public static string LogNumcodeAdded {
            get {
                return ResourceManager.GetString("LogNumcodeAdded", resourceCulture);
            }
        }
        
        public static string LogNumcodeAssigned {
            get {
                return ResourceManager.GetString("LogNumcodeAssigned", resourceCulture);
            }
        }
        
        public static string LogPairingSuccess {
            get {
                return ResourceManager.GetString("LogPairingSuccess", resourceCulture);
            }
        }
        
        public static string LogRelayOpen {
            get {
                return ResourceManager.GetString("LogRelayOpen", resourceCulture);
            }
        }
        
        public static string LogSettingFPChanged {
            get {
                return ResourceManager.GetString("LogSettingFPChanged", resourceCulture);
            }
        }
        
        public static string LogSettingNfcChanged {
            get {
                return ResourceManager.GetString("LogSettingNfcChanged", resourceCulture);
            }
        }
        
        public static string LogSettingNumcodeChanged {
            get {
                return ResourceManager.GetString("LogSettingNumcodeChanged", resourceCulture);
            }
        }
        
        public static string LogSysSettingsUpdate {
            get {
                return ResourceManager.GetString("LogSysSettingsUpdate", resourceCulture);
            }
        }
        
        public static string LogTimerAdded {
            get {
                return ResourceManager.GetString("LogTimerAdded", resourceCulture);
            }
        }
        
        public static string LogTimerChanged {
            get {
                return ResourceManager.GetString("LogTimerChanged", resourceCulture);
            }
        }
        
        public static string LogTimerDeleted {
            get {
                return ResourceManager.GetString("LogTimerDeleted", resourceCulture);
            }
        }
        
        public static string LogUserAdded {
            get {
                return ResourceManager.GetString("LogUserAdded", resourceCulture);
            }
        }
        
        public static string LogUserDeleted {
            get {
                return ResourceManager.GetString("LogUserDeleted", resourceCulture);
            }
        }
        
        public static string LogUserModified {
            get {
                return ResourceManager.GetString("LogUserModified", resourceCulture);
            }
        }
        
        public static string LogWifiOFF {
            get {
                return ResourceManager.GetString("LogWifiOFF", resourceCulture);
            }
        }
        
        public static string LogWifiON {
            get {
                return ResourceManager.GetString("LogWifiON", resourceCulture);
            }
        }
        
        public static string LowFarSetting {
            get {
                return ResourceManager.GetString("LowFarSetting", resourceCulture);
            }
        }
        
        public static string LowText {
            get {
                return ResourceManager.GetString("LowText", resourceCulture);
            }
        }
        
        public static string MainDoorFreePassLabel {
            get {
                return ResourceManager.GetString("MainDoorFreePassLabel", resourceCulture);
            }
        }
        
        public static string MainDoorRelayText {
            get {
                return ResourceManager.GetString("MainDoorRelayText", resourceCulture);
            }
        }
        
        public static string MainUnlockNfcHelp {
            get {
                return ResourceManager.GetString("MainUnlockNfcHelp", resourceCulture);
            }
        }
        
        public static string ModuleLabel {
            get {
                return ResourceManager.GetString("ModuleLabel", resourceCulture);
            }
        }
        
        public static string MotorHandleSettingsLabel {
            get {
                return ResourceManager.GetString("MotorHandleSettingsLabel", resourceCulture);
            }
        }
        
        public static string MotorSettingsTitle {
            get {
                return ResourceManager.GetString("MotorSettingsTitle", resourceCulture);
            }
        }
        
        public static string NewBTControlUnitChangedSuccess {
            get {
                return ResourceManager.GetString("NewBTControlUnitChangedSuccess", resourceCulture);
            }
        }
        
        public static string NewBTControlUnitQuestion {
            get {
                return ResourceManager.GetString("NewBTControlUnitQuestion", resourceCulture);
            }
        }
        
        public static string NewBtDeviceFoundQuestion {
            get {
                return ResourceManager.GetString("NewBtDeviceFoundQuestion", resourceCulture);
            }
        }
        
        public static string NewBtDeviceFoundTitle {
            get {
                return ResourceManager.GetString("NewBtDeviceFoundTitle", resourceCulture);
            }
        }
        
        public static string NewDeviceFoundText {
            get {
                return ResourceManager.GetString("NewDeviceFoundText", resourceCulture);
            }
        }
        
        public static string NewFirmwareVersion {
            get {
                return ResourceManager.GetString("NewFirmwareVersion", resourceCulture);
            }
        }
        
        public static string NewFWAvailableText {
            get {
                return ResourceManager.GetString("NewFWAvailableText", resourceCulture);
            }
        }
        
        public static string NfcDevicesTitle {
            get {
                return ResourceManager.GetString("NfcDevicesTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key literal is NFCNotAvaiable with exactly this spelling and casing.
        /// NFCNotAvaiableException below is a different key, not an extension of this one.
        /// </summary>
        public static string NFCNotAvaiable {
            get {
                return ResourceManager.GetString("NFCNotAvaiable", resourceCulture);
            }
        }
        
        public static string NFCNotAvaiableException {
            get {
                return ResourceManager.GetString("NFCNotAvaiableException", resourceCulture);
            }
        }
        
        public static string NfcPairedSuccessToast {
            get {
                return ResourceManager.GetString("NfcPairedSuccessToast", resourceCulture);
            }
        }
        
        public static string NfcTouch {
            get {
                return ResourceManager.GetString("NfcTouch", resourceCulture);
            }
        }
        
        public static string NfcVerificationOKToast {
            get {
                return ResourceManager.GetString("NfcVerificationOKToast", resourceCulture);
            }
        }
        
        public static string NfcVerifiedSuccessText {
            get {
                return ResourceManager.GetString("NfcVerifiedSuccessText", resourceCulture);
            }
        }
        
        public static string NfcWriterCannotWrite {
            get {
                return ResourceManager.GetString("NfcWriterCannotWrite", resourceCulture);
            }
        }
        
        public static string NfcWriterWriteSuccess {
            get {
                return ResourceManager.GetString("NfcWriterWriteSuccess", resourceCulture);
            }
        }
        
        public static string NoBlePermissionAlertText {
            get {
                return ResourceManager.GetString("NoBlePermissionAlertText", resourceCulture);
            }
        }
        
        public static string NoDeviceSelectedErrorText {
            get {
                return ResourceManager.GetString("NoDeviceSelectedErrorText", resourceCulture);
            }
        }
        
        public static string NoLocationPermissionAlertText {
            get {
                return ResourceManager.GetString("NoLocationPermissionAlertText", resourceCulture);
            }
        }
        
        public static string NoNewFirmwareText {
            get {
                return ResourceManager.GetString("NoNewFirmwareText", resourceCulture);
            }
        }
        
        public static string NoPermissionAlertTitleText {
            get {
                return ResourceManager.GetString("NoPermissionAlertTitleText", resourceCulture);
            }
        }
        
        public static string NoUserInfoFingerprintText {
            get {
                return ResourceManager.GetString("NoUserInfoFingerprintText", resourceCulture);
            }
        }
        
        public static string NoUserInfoKeycodeText {
            get {
                return ResourceManager.GetString("NoUserInfoKeycodeText", resourceCulture);
            }
        }
        
        public static string NoUserInfoNfcDeviceText {
            get {
                return ResourceManager.GetString("NoUserInfoNfcDeviceText", resourceCulture);
            }
        }
        
        public static string NumpadCodeListShowLabel {
            get {
                return ResourceManager.GetString("NumpadCodeListShowLabel", resourceCulture);
            }
        }
        
        public static string NumpadCodesTitle {
            get {
                return ResourceManager.GetString("NumpadCodesTitle", resourceCulture);
            }
        }
        
        public static string PhoneRegisteredForOpenToast {
            get {
                return ResourceManager.GetString("PhoneRegisteredForOpenToast", resourceCulture);
            }
        }
        
        public static string ReaderDeviceAddExisting {
            get {
                return ResourceManager.GetString("ReaderDeviceAddExisting", resourceCulture);
            }
        }
        
        public static string ReaderDeviceAddToListSuccessToast {
            get {
                return ResourceManager.GetString("ReaderDeviceAddToListSuccessToast", resourceCulture);
            }
        }
        
        public static string ReaderDeviceEnterNewName {
            get {
                return ResourceManager.GetString("ReaderDeviceEnterNewName", resourceCulture);
            }
        }
        
        public static string ReaderDeviceEnterPassword {
            get {
                return ResourceManager.GetString("ReaderDeviceEnterPassword", resourceCulture);
            }
        }
        
        public static string ReaderDeviceNotFoundHelp {
            get {
                return ResourceManager.GetString("ReaderDeviceNotFoundHelp", resourceCulture);
            }
        }
        
        public static string ReaderDeviceNotFoundTitle {
            get {
                return ResourceManager.GetString("ReaderDeviceNotFoundTitle", resourceCulture);
            }
        }
        
        public static string ReaderDevicePassword {
            get {
                return ResourceManager.GetString("ReaderDevicePassword", resourceCulture);
            }
        }
        
        public static string ReaderDeviceRenameInprogress {
            get {
                return ResourceManager.GetString("ReaderDeviceRenameInprogress", resourceCulture);
            }
        }
        
        public static string ReaderSettingsTitle {
            get {
                return ResourceManager.GetString("ReaderSettingsTitle", resourceCulture);
            }
        }
        
        public static string RemoveButton {
            get {
                return ResourceManager.GetString("RemoveButton", resourceCulture);
            }
        }
        
        public static string SaveSettingsButton {
            get {
                return ResourceManager.GetString("SaveSettingsButton", resourceCulture);
            }
        }
        
        public static string ScanningForNewDevicesText {
            get {
                return ResourceManager.GetString("ScanningForNewDevicesText", resourceCulture);
            }
        }
        
        public static string SecondRelayText {
            get {
                return ResourceManager.GetString("SecondRelayText", resourceCulture);
            }
        }
        
        public static string SetActionsKeycodeTitle {
            get {
                return ResourceManager.GetString("SetActionsKeycodeTitle", resourceCulture);
            }
        }
        
        public static string SetActionsNfcTitle {
            get {
                return ResourceManager.GetString("SetActionsNfcTitle", resourceCulture);
            }
        }
        
        public static string SettingsAlwaysonSwitch {
            get {
                return ResourceManager.GetString("SettingsAlwaysonSwitch", resourceCulture);
            }
        }
        
        /// <summary>
        /// An entry that exists with empty text counts as found: the empty string is returned and
        /// no parent culture is consulted.
        /// </summary>
        public static string SliderHelperTriggerLabel {
            get {
                return ResourceManager.GetString("SliderHelperTriggerLabel", resourceCulture);
            }
        }
        
        public static string SliderHelperUnlockLabel {
            get {
                return ResourceManager.GetString("SliderHelperUnlockLabel", resourceCulture);
            }
        }
        
        /// <summary>
        /// A short key that GetString matches as a whole name, so Timer never picks up
        /// TimerDefaultName or any other entry that starts with Timer.
        /// </summary>
        public static string Timer {
            get {
                return ResourceManager.GetString("Timer", resourceCulture);
            }
        }
        
        public static string TimerAssignedUsersButtonLabel {
            get {
                return ResourceManager.GetString("TimerAssignedUsersButtonLabel", resourceCulture);
            }
        }
        
        public static string TimerAutomatic {
            get {
                return ResourceManager.GetString("TimerAutomatic", resourceCulture);
            }
        }
        
        public static string TimerAutomaticDescription {
            get {
                return ResourceManager.GetString("TimerAutomaticDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// The value depends on the culture in effect at each read, so the same property can return
        /// different text under different cultures.
        /// </summary>
        public static string TimerDefaultName {
            get {
                return ResourceManager.GetString("TimerDefaultName", resourceCulture);
            }
        }
        
        public static string TimerEndLabel {
            get {
                return ResourceManager.GetString("TimerEndLabel", resourceCulture);
            }
        }
        
        public static string TimerNamePlaceholderText {
            get {
                return ResourceManager.GetString("TimerNamePlaceholderText", resourceCulture);
            }
        }
        
        public static string TimerRepeatableLabel {
            get {
                return ResourceManager.GetString("TimerRepeatableLabel", resourceCulture);
            }
        }
        
        public static string TimerStartLabel {
            get {
                return ResourceManager.GetString("TimerStartLabel", resourceCulture);
            }
        }
        
        /// <summary>
        /// With resourceCulture left null, each read uses the UI culture of the thread that makes
        /// it. A toast text fetched on a background thread therefore follows that thread's culture,
        /// which can differ from the UI thread's.
        /// </summary>
        public static string ToastEnrollCancelSuccess {
            get {
                return ResourceManager.GetString("ToastEnrollCancelSuccess", resourceCulture);
            }
        }
        
        public static string ToastEnrollStartReject {
            get {
                return ResourceManager.GetString("ToastEnrollStartReject", resourceCulture);
            }
        }
        
        public static string ToastEnrollStartSuccess {
            get {
                return ResourceManager.GetString("ToastEnrollStartSuccess", resourceCulture);
            }
        }
        
        public static string ToastEnrollStartUnknownError {
            get {
                return ResourceManager.GetString("ToastEnrollStartUnknownError", resourceCulture);
            }
        }
        
        public static string ToastFingerAssignSuccess {
            get {
                return ResourceManager.GetString("ToastFingerAssignSuccess", resourceCulture);
            }
        }
        
        public static string ToastFingerDeleteSuccess {
            get {
                return ResourceManager.GetString("ToastFingerDeleteSuccess", resourceCulture);
            }
        }
        
        public static string ToastFingerDisableSuccess {
            get {
                return ResourceManager.GetString("ToastFingerDisableSuccess", resourceCulture);
            }
        }
        
        public static string ToastFingerEnableSuccess {
            get {
                return ResourceManager.GetString("ToastFingerEnableSuccess", resourceCulture);
            }
        }
        
        public static string ToastFingerTimerAssignedSuccess {
            get {
                return ResourceManager.GetString("ToastFingerTimerAssignedSuccess", resourceCulture);
            }
        }
        
        public static string ToastFingerUpdateError {
            get {
                return ResourceManager.GetString("ToastFingerUpdateError", resourceCulture);
            }
        }
        
        public static string ToastFingerUpdateReject {
            get {
                return ResourceManager.GetString("ToastFingerUpdateReject", resourceCulture);
            }
        }
        
        /// <summary>
        /// The literal is spelled ToastFingerUpdateSucess, as are ToastUserRenamedSucess and
        /// ToastTimerUpdateUknownError. Each resource entry must carry the same spelling, or its
        /// getter returns null.
        /// </summary>
        public static string ToastFingerUpdateSucess {
            get {
                return ResourceManager.GetString("ToastFingerUpdateSucess", resourceCulture);
            }
        }
        
        public static string ToastFreeEntranceDisabled {
            get {
                return ResourceManager.GetString("ToastFreeEntranceDisabled", resourceCulture);
            }
        }
        
        public static string ToastFreeEntranceEnabled {
            get {
                return ResourceManager.GetString("ToastFreeEntranceEnabled", resourceCulture);
            }
        }
        
        /// <summary>
        /// The ToastFWUpgrade keys are separate from the FirmwareUpgrade keys above. Similar
        /// wording does not link two entries, and each needs its own translation.
        /// </summary>
        public static string ToastFWUpgradeCheck {
            get {
                return ResourceManager.GetString("ToastFWUpgradeCheck", resourceCulture);
            }
        }
        
        public static string ToastFWUpgradeContentError {
            get {
                return ResourceManager.GetString("ToastFWUpgradeContentError", resourceCulture);
            }
        }
        
        public static string ToastFWUpgradeError {
            get {
                return ResourceManager.GetString("ToastFWUpgradeError", resourceCulture);
            }
        }
        
        public static string ToastFWUpgradeSuccess {
            get {
                return ResourceManager.GetString("ToastFWUpgradeSuccess", resourceCulture);
            }
        }
        
        public static string ToastInternetConnectionProblem {
            get {
                return ResourceManager.GetString("ToastInternetConnectionProblem", resourceCulture);
            }
        }
        
        public static string ToastKeycodeAddError {
            get {
                return ResourceManager.GetString("ToastKeycodeAddError", resourceCulture);
            }
        }
        
        public static string ToastKeycodeAddSuccess {
            get {
                return ResourceManager.GetString("ToastKeycodeAddSuccess", resourceCulture);
            }
        }
        
        public static string ToastKeycodeAssignSuccess {
            get {
                return ResourceManager.GetString("ToastKeycodeAssignSuccess", resourceCulture);
            }
        }
        
        public static string ToastKeycodeDeleteSuccess {
            get {
                return ResourceManager.GetString("ToastKeycodeDeleteSuccess", resourceCulture);
            }
        }
        
        public static string ToastKeycodeDisabledSuccess {
            get {
                return ResourceManager.GetString("ToastKeycodeDisabledSuccess", resourceCulture);
            }
        }
        
        public static string ToastKeycodeEnabledSuccess {
            get {
                return ResourceManager.GetString("ToastKeycodeEnabledSuccess", resourceCulture);
            }
        }
        
        public static string ToastKeycodeUpdateSuccess {
            get {
                return ResourceManager.GetString("ToastKeycodeUpdateSuccess", resourceCulture);
            }
        }
        
        public static string ToastNfcDeleteSuccess {
            get {
                return ResourceManager.GetString("ToastNfcDeleteSuccess", resourceCulture);
            }
        }
        
        public static string ToastNfcDisabledSuccess {
            get {
                return ResourceManager.GetString("ToastNfcDisabledSuccess", resourceCulture);
            }
        }
        
        public static string ToastNfcEnabledSuccess {
            get {
                return ResourceManager.GetString("ToastNfcEnabledSuccess", resourceCulture);
            }
        }
        
        public static string ToastNfcEnrollError {
            get {
                return ResourceManager.GetString("ToastNfcEnrollError", resourceCulture);
            }
        }
        
        public static string ToastNfcEnrollSuccess {
            get {
                return ResourceManager.GetString("ToastNfcEnrollSuccess", resourceCulture);
            }
        }
        
        public static string ToastNfcUpdateError {
            get {
                return ResourceManager.GetString("ToastNfcUpdateError", resourceCulture);
            }
        }
        
        public static string ToastNfcUpdateSuccess {
            get {
                return ResourceManager.GetString("ToastNfcUpdateSuccess", resourceCulture);
            }
        }
        
        public static string ToastTimerDeleteSuccess {
            get {
                return ResourceManager.GetString("ToastTimerDeleteSuccess", resourceCulture);
            }
        }
        
        public static string ToastTimerDisabledSuccess {
            get {
                return ResourceManager.GetString("ToastTimerDisabledSuccess", resourceCulture);
            }
        }
        
        public static string ToastTimerEnabledSuccess {
            get {
                return ResourceManager.GetString("ToastTimerEnabledSuccess", resourceCulture);
            }
        }
        
        public static string ToastTimerUpdateReject {
            get {
                return ResourceManager.GetString("ToastTimerUpdateReject", resourceCulture);
            }
        }
        
        public static string ToastTimerUpdateSuccess {
            get {
                return ResourceManager.GetString("ToastTimerUpdateSuccess", resourceCulture);
            }
        }
        
        public static string ToastTimerUpdateUknownError {
            get {
                return ResourceManager.GetString("ToastTimerUpdateUknownError", resourceCulture);
            }
        }
        
        public static string ToastUserAddedSuccess {
            get {
                return ResourceManager.GetString("ToastUserAddedSuccess", resourceCulture);
            }
        }
        
        public static string ToastUserDeletedError {
            get {
                return ResourceManager.GetString("ToastUserDeletedError", resourceCulture);
            }
        }
        
        public static string ToastUserDeletedSuccess {
            get {
                return ResourceManager.GetString("ToastUserDeletedSuccess", resourceCulture);
            }
        }
        
        public static string ToastUserDisabledSuccess {
            get {
                return ResourceManager.GetString("ToastUserDisabledSuccess", resourceCulture);
            }
        }
        
        public static string ToastUserEnabledSuccess {
            get {
                return ResourceManager.GetString("ToastUserEnabledSuccess", resourceCulture);
            }
        }
        
        public static string ToastUserOnlyDeleteSuccess {
            get {
                return ResourceManager.GetString("ToastUserOnlyDeleteSuccess", resourceCulture);
            }
        }
        
        public static string ToastUserRenamedSucess {
            get {
                return ResourceManager.GetString("ToastUserRenamedSucess", resourceCulture);
            }
        }
        
        public static string ToastUserUpdateError {
            get {
                return ResourceManager.GetString("ToastUserUpdateError", resourceCulture);
            }
        }
        
        /// <summary>
        /// TotalFingerprintsLabel and TotalFingersLabel are distinct keys that differ only in their
        /// middle word, and neither getter inserts a count.
        /// </summary>
        public static string TotalFingerprintsLabel {
            get {
                return ResourceManager.GetString("TotalFingerprintsLabel", resourceCulture);
            }
        }
        
        public static string TotalFingersLabel {
            get {
                return ResourceManager.GetString("TotalFingersLabel", resourceCulture);
            }
        }
        
        public static string UsernameExistsErrorText {
            get {
                return ResourceManager.GetString("UsernameExistsErrorText", resourceCulture);
            }
        }
        
        public static string UsernamePlaceholderText {
            get {
                return ResourceManager.GetString("UsernamePlaceholderText", resourceCulture);
            }
        }
        
        public static string UserNotDefinedText {
            get {
                return ResourceManager.GetString("UserNotDefinedText", resourceCulture);
            }
        }
        
        public static string UserRelaySwitchTimeLabel {
            get {
                return ResourceManager.GetString("UserRelaySwitchTimeLabel", resourceCulture);
            }
        }
        
        public static string WaitAdminModeDetailsText {
            get {
                return ResourceManager.GetString("WaitAdminModeDetailsText", resourceCulture);
            }
        }
        
        public static string WaitAdminModeTitle {
            get {
                return ResourceManager.GetString("WaitAdminModeTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// No length is measured or enforced here; this getter and WarningUsernameLengthText return
        /// stored text only.
        /// </summary>
        public static string WarningPasswordLengthText {
            get {
                return ResourceManager.GetString("WarningPasswordLengthText", resourceCulture);
            }
        }
        
        public static string WarningUsernameLengthText {
            get {
                return ResourceManager.GetString("WarningUsernameLengthText", resourceCulture);
            }
        }
        
        public static string WarningUsernameNotAllowed {
            get {
                return ResourceManager.GetString("WarningUsernameNotAllowed", resourceCulture);
            }
        }
        
        /// <summary>
        /// The seven weekday keys are declared alphabetically, from Friday to Wednesday, not in
        /// calendar order. Code that maps a day number to a label cannot rely on member order and
        /// must name each property.
        /// </summary>
        public static string WeekdayFridayLabel {
            get {
                return ResourceManager.GetString("WeekdayFridayLabel", resourceCulture);
            }
        }
        
        public static string WeekdayMondayLabel {
            get {
                return ResourceManager.GetString("WeekdayMondayLabel", resourceCulture);
            }
        }
        
        public static string WeekdaySaturdayLabel {
            get {
                return ResourceManager.GetString("WeekdaySaturdayLabel", resourceCulture);
            }
        }
        
        public static string WeekdaySundayLabel {
            get {
                return ResourceManager.GetString("WeekdaySundayLabel", resourceCulture);
            }
        }
        
        public static string WeekdayThursdayLabel {
            get {
                return ResourceManager.GetString("WeekdayThursdayLabel", resourceCulture);
            }
        }
        
        public static string WeekdayTuesdayLabel {
            get {
                return ResourceManager.GetString("WeekdayTuesdayLabel", resourceCulture);
            }
        }
        
        public static string WeekdayWednesdayLabel {
            get {
                return ResourceManager.GetString("WeekdayWednesdayLabel", resourceCulture);
            }
        }
        
        public static string WifiAPNameLabel {
            get {
                return ResourceManager.GetString("WifiAPNameLabel", resourceCulture);
            }
        }
        
        public static string WifiAPPasswordLabel {
            get {
                return ResourceManager.GetString("WifiAPPasswordLabel", resourceCulture);
            }
        }
        
        public static string WifiNotAvailableDialog {
            get {
                return ResourceManager.GetString("WifiNotAvailableDialog", resourceCulture);
            }
        }
        
        /// <summary>
        /// Five WifiStatus keys follow. This class takes no status value, so turning a connection
        /// state into one of them means the caller picks the property.
        /// </summary>
        public static string WifiStatusAuthorised {
            get {
                return ResourceManager.GetString("WifiStatusAuthorised", resourceCulture);
            }
        }
        
        public static string WifiStatusConnected {
            get {
                return ResourceManager.GetString("WifiStatusConnected", resourceCulture);
            }
        }
        
        public static string WifiStatusConnecting {
            get {
                return ResourceManager.GetString("WifiStatusConnecting", resourceCulture);
            }
        }
        
        public static string WifiStatusDisconnected {
            get {
                return ResourceManager.GetString("WifiStatusDisconnected", resourceCulture);
            }
        }
        
        public static string WifiStatusWifiOFF {
            get {
                return ResourceManager.GetString("WifiStatusWifiOFF", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like every getter here, this returns null rather than throwing when the key is absent
        /// from every resource set, so callers must be ready for null.
        /// </summary>
        public static string WrongPasswordText {
            get {
                return ResourceManager.GetString("WrongPasswordText", resourceCulture);
            }
        }
    }
}
