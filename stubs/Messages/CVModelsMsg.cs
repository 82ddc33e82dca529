// Stand-in for the product's REST model message library CVModelsMsg (outside code): the server
// plan models of the plan REST API, as the server plan handler reads and writes them.
using System.Collections.Generic;

namespace CVModelsMsg
{
    public class GenericResp : ProcessingInfoBase
    {
        public int errorCode { get; set; }
        public string errorMessage { get; set; }
    }

    public class IdName : ProcessingInfoBase
    {
        private int _id;
        private string _name;

        public int id { get => _id; set { _id = value; isidSet = true; } }
        public bool isidSet { get; private set; }
        public string name { get => _name; set { _name = value; isnameSet = true; } }
        public bool isnameSet { get; private set; }
    }

    public enum StoragePoolType
    {
        NotDeduplicated = 0,
        Deduplicated = 1
    }

    public class StoragePool : ProcessingInfoBase
    {
        private int _id;
        private string _name;

        public int id { get => _id; set { _id = value; isidSet = true; } }
        public bool isidSet { get; private set; }
        public string name { get => _name; set { _name = value; isnameSet = true; } }
        public bool isnameSet { get; private set; }
        public StoragePoolType type { get; set; }
    }

    public enum DayOfTheWeek
    {
        Sunday = 0,
        Monday = 1,
        Tuesday = 2,
        Wednesday = 3,
        Thursday = 4,
        Friday = 5,
        Saturday = 6
    }

    public enum MonthOfYear
    {
        January = 0,
        February = 1,
        March = 2,
        April = 3,
        May = 4,
        June = 5,
        July = 6,
        August = 7,
        September = 8,
        October = 9,
        November = 10,
        December = 11
    }

    public enum WeekOfMonth
    {
        First = 0,
        Second = 1,
        Third = 2,
        Fourth = 3,
        Last = 4
    }

    public class PlanPattern : ProcessingInfoBase
    {
        private int _startTime;
        private int _minuteFrequency;
        private int _hourlyFrequency;
        private int _dailyFrequency;
        private int _weeklyFrequency;
        private List<DayOfTheWeek> _weeklyFrequencyDays;
        private WeekOfMonth _monthlyFrequencyWeekOfMonth;
        private DayOfTheWeek _monthlyFrequencyDayOfTheWeek;
        private int _yearlyFrequencyDayOfMonth;
        private MonthOfYear _yearlyFrequencyMonthOfYear;
        private WeekOfMonth _yearlyFrequencyWeekOfMonth;
        private DayOfTheWeek _yearlyFrequencyDayOfTheWeek;

        public int startTime { get => _startTime; set { _startTime = value; isstartTimeSet = true; } }
        public bool isstartTimeSet { get; private set; }
        public int minuteFrequency { get => _minuteFrequency; set { _minuteFrequency = value; isminuteFrequencySet = true; } }
        public bool isminuteFrequencySet { get; private set; }
        public int hourlyFrequency { get => _hourlyFrequency; set { _hourlyFrequency = value; ishourlyFrequencySet = true; } }
        public bool ishourlyFrequencySet { get; private set; }
        public int dailyFrequency { get => _dailyFrequency; set { _dailyFrequency = value; isdailyFrequencySet = true; } }
        public bool isdailyFrequencySet { get; private set; }
        public int weeklyFrequency { get => _weeklyFrequency; set { _weeklyFrequency = value; isweeklyFrequencySet = true; } }
        public bool isweeklyFrequencySet { get; private set; }
        public List<DayOfTheWeek> weeklyFrequencyDays { get => _weeklyFrequencyDays; set { _weeklyFrequencyDays = value; isweeklyFrequencyDaysSet = true; } }
        public bool isweeklyFrequencyDaysSet { get; private set; }
        public WeekOfMonth monthlyFrequencyWeekOfMonth { get => _monthlyFrequencyWeekOfMonth; set { _monthlyFrequencyWeekOfMonth = value; ismonthlyFrequencyWeekOfMonthSet = true; } }
        public bool ismonthlyFrequencyWeekOfMonthSet { get; private set; }
        public DayOfTheWeek monthlyFrequencyDayOfTheWeek { get => _monthlyFrequencyDayOfTheWeek; set { _monthlyFrequencyDayOfTheWeek = value; ismonthlyFrequencyDayOfTheWeekSet = true; } }
        public bool ismonthlyFrequencyDayOfTheWeekSet { get; private set; }
        public int yearlyFrequencyDayOfMonth { get => _yearlyFrequencyDayOfMonth; set { _yearlyFrequencyDayOfMonth = value; isyearlyFrequencyDayOfMonthSet = true; } }
        public bool isyearlyFrequencyDayOfMonthSet { get; private set; }
        public MonthOfYear yearlyFrequencyMonthOfYear { get => _yearlyFrequencyMonthOfYear; set { _yearlyFrequencyMonthOfYear = value; isyearlyFrequencyMonthOfYearSet = true; } }
        public bool isyearlyFrequencyMonthOfYearSet { get; private set; }
        public WeekOfMonth yearlyFrequencyWeekOfMonth { get => _yearlyFrequencyWeekOfMonth; set { _yearlyFrequencyWeekOfMonth = value; isyearlyFrequencyWeekOfMonthSet = true; } }
        public bool isyearlyFrequencyWeekOfMonthSet { get; private set; }
        public DayOfTheWeek yearlyFrequencyDayOfTheWeek { get => _yearlyFrequencyDayOfTheWeek; set { _yearlyFrequencyDayOfTheWeek = value; isyearlyFrequencyDayOfTheWeekSet = true; } }
        public bool isyearlyFrequencyDayOfTheWeekSet { get; private set; }
    }

    public class DayAndTime : ProcessingInfoBase
    {
        public List<DayOfTheWeek> dayOfWeek { get; set; }
        public int startTime { get; set; }
        public int endTime { get; set; }
    }

    public class ServerBackupPlanRPO : ProcessingInfoBase
    {
        private PlanPattern _incrementalBackupFrequency;
        private bool _addFullBackup;
        private PlanPattern _fullBackupFrequency;
        private List<DayAndTime> _backupWindow;
        private List<DayAndTime> _fullBackupWindow;

        public PlanPattern incrementalBackupFrequency { get => _incrementalBackupFrequency; set { _incrementalBackupFrequency = value; isincrementalBackupFrequencySet = true; } }
        public bool isincrementalBackupFrequencySet { get; private set; }
        public bool addFullBackup { get => _addFullBackup; set { _addFullBackup = value; isaddFullBackupSet = true; } }
        public bool isaddFullBackupSet { get; private set; }
        public PlanPattern fullBackupFrequency { get => _fullBackupFrequency; set { _fullBackupFrequency = value; isfullBackupFrequencySet = true; } }
        public bool isfullBackupFrequencySet { get; private set; }
        public List<DayAndTime> backupWindow { get => _backupWindow; set { _backupWindow = value; isbackupWindowSet = true; } }
        public bool isbackupWindowSet { get; private set; }
        public List<DayAndTime> fullBackupWindow { get => _fullBackupWindow; set { _fullBackupWindow = value; isfullBackupWindowSet = true; } }
        public bool isfullBackupWindowSet { get; private set; }
    }

    /// <summary>Whether a derived plan may (OPTIONAL), must (MUST) or may not (NOT_ALLOWED) set a part itself.</summary>
    public class PlanContent : ProcessingInfoBase
    {
        private List<string> _windowsIncludedPaths;
        private List<string> _windowsExcludedPaths;
        private List<string> _unixIncludedPaths;
        private List<string> _unixExcludedPaths;
        private List<string> _macIncludedPaths;
        private List<string> _macExcludedPaths;
        private bool _backupSystemState;
        private bool _useVSSForSystemState;
        private bool _backupSystemStateOnlyWithFullBackup;

        public List<string> windowsIncludedPaths { get => _windowsIncludedPaths; set { _windowsIncludedPaths = value; iswindowsIncludedPathsSet = true; } }
        public bool iswindowsIncludedPathsSet { get; private set; }
        public List<string> windowsExcludedPaths { get => _windowsExcludedPaths; set { _windowsExcludedPaths = value; iswindowsExcludedPathsSet = true; } }
        public bool iswindowsExcludedPathsSet { get; private set; }
        public List<string> unixIncludedPaths { get => _unixIncludedPaths; set { _unixIncludedPaths = value; isunixIncludedPathsSet = true; } }
        public bool isunixIncludedPathsSet { get; private set; }
        public List<string> unixExcludedPaths { get => _unixExcludedPaths; set { _unixExcludedPaths = value; isunixExcludedPathsSet = true; } }
        public bool isunixExcludedPathsSet { get; private set; }
        public List<string> macIncludedPaths { get => _macIncludedPaths; set { _macIncludedPaths = value; ismacIncludedPathsSet = true; } }
        public bool ismacIncludedPathsSet { get; private set; }
        public List<string> macExcludedPaths { get => _macExcludedPaths; set { _macExcludedPaths = value; ismacExcludedPathsSet = true; } }
        public bool ismacExcludedPathsSet { get; private set; }
        public bool backupSystemState { get => _backupSystemState; set { _backupSystemState = value; isbackupSystemStateSet = true; } }
        public bool isbackupSystemStateSet { get; private set; }
        public bool useVSSForSystemState { get => _useVSSForSystemState; set { _useVSSForSystemState = value; isuseVSSForSystemStateSet = true; } }
        public bool isuseVSSForSystemStateSet { get; private set; }
        public bool backupSystemStateOnlyWithFullBackup { get => _backupSystemStateOnlyWithFullBackup; set { _backupSystemStateOnlyWithFullBackup = value; isbackupSystemStateOnlyWithFullBackupSet = true; } }
        public bool isbackupSystemStateOnlyWithFullBackupSet { get; private set; }
    }

    public enum PlanOverrideType
    {
        OPTIONAL = 0,
        MUST = 1,
        NOT_ALLOWED = 2
    }

    public class PlanOverrideSettings : ProcessingInfoBase
    {
        private PlanOverrideType _backupContent;
        private PlanOverrideType _rpo;
        private PlanOverrideType _backupDestination;

        public PlanOverrideType backupContent { get => _backupContent; set { _backupContent = value; isbackupContentSet = true; } }
        public bool isbackupContentSet { get; private set; }
        public PlanOverrideType rpo { get => _rpo; set { _rpo = value; isrpoSet = true; } }
        public bool isrpoSet { get; private set; }
        public PlanOverrideType backupDestination { get => _backupDestination; set { _backupDestination = value; isbackupDestinationSet = true; } }
        public bool isbackupDestinationSet { get; private set; }
    }

    public enum PlanFullBackupType
    {
        ALLFULLS = 0,
        HOURLYFULLS = 1,
        DAILYFULLS = 2,
        WEEKLYFULLS = 3,
        MONTHLYFULLS = 4,
        QUARTERLYFULLS = 5,
        HALFYEARLYFULLS = 6,
        YEARLYFULLS = 7
    }

    public class PlanRetentionRule : ProcessingInfoBase
    {
        private PlanFullBackupType _type;
        private int _retentionPeriodDays;
        private bool _isInfiniteRetention;

        public PlanFullBackupType type { get => _type; set { _type = value; istypeSet = true; } }
        public bool istypeSet { get; private set; }
        public int retentionPeriodDays { get => _retentionPeriodDays; set { _retentionPeriodDays = value; isretentionPeriodDaysSet = true; } }
        public bool isretentionPeriodDaysSet { get; private set; }
        public bool isInfiniteRetention { get => _isInfiniteRetention; set { _isInfiniteRetention = value; isisInfiniteRetentionSet = true; } }
        public bool isisInfiniteRetentionSet { get; private set; }
    }

    public enum PlanCopyType
    {
        Normal = 0,
        Snap = 1
    }

    /// <summary>The kinds of snap copy; the names a request gives and those an answer gives share values.</summary>
    public enum PlanCopyTypeName
    {
        SnapCopy = 0, CLOUDCOPY = 0,
        DefaultMirrorCopy = 1, MIRRORCOPY = 1,
        DefaultSnapRepliCopy = 2, PRIMARYSNAPS = 2,
        SnapVaultMirrorCopy = 3, SECONDARYSNAPS = 3,
        SnapVaultSnapRepliCopy = 4, OTHERS = 4
    }

    /// <summary>Region maps (Aws, ARRAY) and array replica pairs (Vsa, MMSM).</summary>
    public enum SnapshotCopyMappingVendors
    {
        Aws = 1, ARRAY = 1,
        Vsa = 2, MMSM = 2
    }

    public class SnapshotCopyMapping : ProcessingInfoBase
    {
        private SnapshotCopyMappingVendors _vendor;
        private IdName _source;
        private IdName _target;

        public SnapshotCopyMappingVendors vendor { get => _vendor; set { _vendor = value; isvendorSet = true; } }
        public bool isvendorSet { get; private set; }
        public IdName source { get => _source; set { _source = value; issourceSet = true; } }
        public bool issourceSet { get; private set; }
        public IdName target { get => _target; set { _target = value; istargetSet = true; } }
        public bool istargetSet { get; private set; }
    }

    public class PlanBackupDestination : ProcessingInfoBase
    {
        private IdName _planBackupDestination;
        private StoragePool _storagePool;
        private int _retentionPeriodDays;
        private int _snapRecoveryPoints;
        private IdName _sourceCopy;
        private long _backupStartTime;
        private PlanFullBackupType _backupsToCopy;
        private bool _useExtendedRetentionRules;
        private PlanRetentionRule _firstExtendedRetentionRule;
        private PlanRetentionRule _secondExtendedRetentionRule;
        private PlanRetentionRule _thirdExtendedRetentionRule;
        private bool _isSnapCopy;
        private bool _isDefault;
        private bool _isMirrorCopy;
        private PlanCopyType _copyType;
        private PlanCopyTypeName _copyTypeName;
        private List<SnapshotCopyMapping> _mappings;
        private IdName _region;

        public IdName planBackupDestination { get => _planBackupDestination; set { _planBackupDestination = value; isplanBackupDestinationSet = true; } }
        public bool isplanBackupDestinationSet { get; private set; }
        public StoragePool storagePool { get => _storagePool; set { _storagePool = value; isstoragePoolSet = true; } }
        public bool isstoragePoolSet { get; private set; }
        public int retentionPeriodDays { get => _retentionPeriodDays; set { _retentionPeriodDays = value; isretentionPeriodDaysSet = true; } }
        public bool isretentionPeriodDaysSet { get; private set; }
        public int snapRecoveryPoints { get => _snapRecoveryPoints; set { _snapRecoveryPoints = value; issnapRecoveryPointsSet = true; } }
        public bool issnapRecoveryPointsSet { get; private set; }
        public IdName sourceCopy { get => _sourceCopy; set { _sourceCopy = value; issourceCopySet = true; } }
        public bool issourceCopySet { get; private set; }
        public long backupStartTime { get => _backupStartTime; set { _backupStartTime = value; isbackupStartTimeSet = true; } }
        public bool isbackupStartTimeSet { get; private set; }
        public PlanFullBackupType backupsToCopy { get => _backupsToCopy; set { _backupsToCopy = value; isbackupsToCopySet = true; } }
        public bool isbackupsToCopySet { get; private set; }
        public bool useExtendedRetentionRules { get => _useExtendedRetentionRules; set { _useExtendedRetentionRules = value; isuseExtendedRetentionRulesSet = true; } }
        public bool isuseExtendedRetentionRulesSet { get; private set; }
        public PlanRetentionRule firstExtendedRetentionRule { get => _firstExtendedRetentionRule; set { _firstExtendedRetentionRule = value; isfirstExtendedRetentionRuleSet = true; } }
        public bool isfirstExtendedRetentionRuleSet { get; private set; }
        public PlanRetentionRule secondExtendedRetentionRule { get => _secondExtendedRetentionRule; set { _secondExtendedRetentionRule = value; issecondExtendedRetentionRuleSet = true; } }
        public bool issecondExtendedRetentionRuleSet { get; private set; }
        public PlanRetentionRule thirdExtendedRetentionRule { get => _thirdExtendedRetentionRule; set { _thirdExtendedRetentionRule = value; isthirdExtendedRetentionRuleSet = true; } }
        public bool isthirdExtendedRetentionRuleSet { get; private set; }
        public bool isSnapCopy { get => _isSnapCopy; set { _isSnapCopy = value; isisSnapCopySet = true; } }
        public bool isisSnapCopySet { get; private set; }
        public bool isDefault { get => _isDefault; set { _isDefault = value; isisDefaultSet = true; } }
        public bool isisDefaultSet { get; private set; }
        public bool isMirrorCopy { get => _isMirrorCopy; set { _isMirrorCopy = value; isisMirrorCopySet = true; } }
        public bool isisMirrorCopySet { get; private set; }
        public PlanCopyType copyType { get => _copyType; set { _copyType = value; iscopyTypeSet = true; } }
        public bool iscopyTypeSet { get; private set; }
        public PlanCopyTypeName copyTypeName { get => _copyTypeName; set { _copyTypeName = value; iscopyTypeNameSet = true; } }
        public bool iscopyTypeNameSet { get; private set; }
        public List<SnapshotCopyMapping> mappings { get => _mappings; set { _mappings = value; ismappingsSet = true; } }
        public bool ismappingsSet { get; private set; }
        public IdName region { get => _region; set { _region = value; isregionSet = true; } }
        public bool isregionSet { get; private set; }
    }

    public class CreatePlanBackupDestination : ProcessingInfoBase
    {
        private string _backupDestinationName;
        private IdName _storagePool;
        private int _retentionPeriodDays;
        private int _snapRecoveryPoints;
        private IdName _sourceCopy;
        private long _backupStartTime;
        private PlanFullBackupType _backupsToCopy;
        private bool _useExtendedRetentionRules;
        private PlanRetentionRule _firstExtendedRetentionRule;
        private PlanRetentionRule _secondExtendedRetentionRule;
        private PlanRetentionRule _thirdExtendedRetentionRule;
        private bool _isSnapCopy;
        private bool _isMirrorCopy;
        private PlanCopyTypeName _copyTypeName;
        private List<SnapshotCopyMapping> _mappings;

        public string backupDestinationName { get => _backupDestinationName; set { _backupDestinationName = value; isbackupDestinationNameSet = true; } }
        public bool isbackupDestinationNameSet { get; private set; }
        public IdName storagePool { get => _storagePool; set { _storagePool = value; isstoragePoolSet = true; } }
        public bool isstoragePoolSet { get; private set; }
        public int retentionPeriodDays { get => _retentionPeriodDays; set { _retentionPeriodDays = value; isretentionPeriodDaysSet = true; } }
        public bool isretentionPeriodDaysSet { get; private set; }
        public int snapRecoveryPoints { get => _snapRecoveryPoints; set { _snapRecoveryPoints = value; issnapRecoveryPointsSet = true; } }
        public bool issnapRecoveryPointsSet { get; private set; }
        public IdName sourceCopy { get => _sourceCopy; set { _sourceCopy = value; issourceCopySet = true; } }
        public bool issourceCopySet { get; private set; }
        public long backupStartTime { get => _backupStartTime; set { _backupStartTime = value; isbackupStartTimeSet = true; } }
        public bool isbackupStartTimeSet { get; private set; }
        public PlanFullBackupType backupsToCopy { get => _backupsToCopy; set { _backupsToCopy = value; isbackupsToCopySet = true; } }
        public bool isbackupsToCopySet { get; private set; }
        public bool useExtendedRetentionRules { get => _useExtendedRetentionRules; set { _useExtendedRetentionRules = value; isuseExtendedRetentionRulesSet = true; } }
        public bool isuseExtendedRetentionRulesSet { get; private set; }
        public PlanRetentionRule firstExtendedRetentionRule { get => _firstExtendedRetentionRule; set { _firstExtendedRetentionRule = value; isfirstExtendedRetentionRuleSet = true; } }
        public bool isfirstExtendedRetentionRuleSet { get; private set; }
        public PlanRetentionRule secondExtendedRetentionRule { get => _secondExtendedRetentionRule; set { _secondExtendedRetentionRule = value; issecondExtendedRetentionRuleSet = true; } }
        public bool issecondExtendedRetentionRuleSet { get; private set; }
        public PlanRetentionRule thirdExtendedRetentionRule { get => _thirdExtendedRetentionRule; set { _thirdExtendedRetentionRule = value; isthirdExtendedRetentionRuleSet = true; } }
        public bool isthirdExtendedRetentionRuleSet { get; private set; }
        public bool isSnapCopy { get => _isSnapCopy; set { _isSnapCopy = value; isisSnapCopySet = true; } }
        public bool isisSnapCopySet { get; private set; }
        public bool isMirrorCopy { get => _isMirrorCopy; set { _isMirrorCopy = value; isisMirrorCopySet = true; } }
        public bool isisMirrorCopySet { get; private set; }
        public PlanCopyTypeName copyTypeName { get => _copyTypeName; set { _copyTypeName = value; iscopyTypeNameSet = true; } }
        public bool iscopyTypeNameSet { get; private set; }
        public List<SnapshotCopyMapping> mappings { get => _mappings; set { _mappings = value; ismappingsSet = true; } }
        public bool ismappingsSet { get; private set; }
    }

    public class CreatePlanBackupDestinations : ProcessingInfoBase
    {
        private List<CreatePlanBackupDestination> _destinations;
        private IdName _region;

        public List<CreatePlanBackupDestination> destinations { get => _destinations; set { _destinations = value; isdestinationsSet = true; } }
        public bool isdestinationsSet { get; private set; }
        public IdName region { get => _region; set { _region = value; isregionSet = true; } }
        public bool isregionSet { get; private set; }
    }

    public class PlanBackupDestinationResp : ProcessingInfoBase
    {
        public List<IdName> planBackupDestination { get; set; }
    }

    public class PlanSnapshotOptions : ProcessingInfoBase
    {
        private bool _enableBackupCopy;
        private int _backupCopyRPOMins;

        public bool enableBackupCopy { get => _enableBackupCopy; set { _enableBackupCopy = value; isenableBackupCopySet = true; } }
        public bool isenableBackupCopySet { get; private set; }
        public int backupCopyRPOMins { get => _backupCopyRPOMins; set { _backupCopyRPOMins = value; isbackupCopyRPOMinsSet = true; } }
        public bool isbackupCopyRPOMinsSet { get; private set; }
    }

    public class ServerPlanDatabaseOptions : ProcessingInfoBase
    {
        private int _logBackupRPOMins;
        private int _commitFrequencyInHours;
        private bool _useDiskCacheForLogBackups;

        public int logBackupRPOMins { get => _logBackupRPOMins; set { _logBackupRPOMins = value; islogBackupRPOMinsSet = true; } }
        public bool islogBackupRPOMinsSet { get; private set; }
        public int commitFrequencyInHours { get => _commitFrequencyInHours; set { _commitFrequencyInHours = value; iscommitFrequencyInHoursSet = true; } }
        public bool iscommitFrequencyInHoursSet { get; private set; }
        public bool useDiskCacheForLogBackups { get => _useDiskCacheForLogBackups; set { _useDiskCacheForLogBackups = value; isuseDiskCacheForLogBackupsSet = true; } }
        public bool isuseDiskCacheForLogBackupsSet { get; private set; }
    }

    public class ServerPlan : ProcessingInfoBase
    {
        public IdName plan { get; set; }
        public PlanContent backupContent { get; set; }
        public bool allowPlanOverride { get; set; }
        public PlanOverrideSettings overrideSettings { get; set; }
        public ServerBackupPlanRPO rpo { get; set; }
        public List<PlanBackupDestination> backupDestinations { get; set; }
        public bool regionsConfigured { get; set; }
        public PlanSnapshotOptions snapshotOptions { get; set; }
        public ServerPlanDatabaseOptions databaseOptions { get; set; }
    }

    public class CreateServerPlan : ProcessingInfoBase
    {
        private string _planName;
        private IdName _parentPlan;
        private ServerBackupPlanRPO _rpo;

        public string planName { get => _planName; set { _planName = value; isplanNameSet = true; } }
        public bool isplanNameSet { get; private set; }
        public IdName parentPlan { get => _parentPlan; set { _parentPlan = value; isparentPlanSet = true; } }
        public bool isparentPlanSet { get; private set; }
        public ServerBackupPlanRPO rpo { get => _rpo; set { _rpo = value; isrpoSet = true; } }
        public bool isrpoSet { get; private set; }
    }

    public class UpdateServerPlan : ProcessingInfoBase
    {
        private string _newName;
        private ServerBackupPlanRPO _rpo;
        private bool _allowPlanOverride;
        private PlanOverrideSettings _overrideSettings;
        private PlanContent _backupContent;
        private PlanSnapshotOptions _snapshotOptions;
        private ServerPlanDatabaseOptions _databaseOptions;
        private IdName _regionToConfigure;

        public string newName { get => _newName; set { _newName = value; isnewNameSet = true; } }
        public bool isnewNameSet { get; private set; }
        public ServerBackupPlanRPO rpo { get => _rpo; set { _rpo = value; isrpoSet = true; } }
        public bool isrpoSet { get; private set; }
        public bool allowPlanOverride { get => _allowPlanOverride; set { _allowPlanOverride = value; isallowPlanOverrideSet = true; } }
        public bool isallowPlanOverrideSet { get; private set; }
        public PlanOverrideSettings overrideSettings { get => _overrideSettings; set { _overrideSettings = value; isoverrideSettingsSet = true; } }
        public bool isoverrideSettingsSet { get; private set; }
        public PlanContent backupContent { get => _backupContent; set { _backupContent = value; isbackupContentSet = true; } }
        public bool isbackupContentSet { get; private set; }
        public PlanSnapshotOptions snapshotOptions { get => _snapshotOptions; set { _snapshotOptions = value; issnapshotOptionsSet = true; } }
        public bool issnapshotOptionsSet { get; private set; }
        public ServerPlanDatabaseOptions databaseOptions { get => _databaseOptions; set { _databaseOptions = value; isdatabaseOptionsSet = true; } }
        public bool isdatabaseOptionsSet { get; private set; }
        public IdName regionToConfigure { get => _regionToConfigure; set { _regionToConfigure = value; isregionToConfigureSet = true; } }
        public bool isregionToConfigureSet { get; private set; }
    }
}
