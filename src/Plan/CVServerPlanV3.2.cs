/*
 * Turns plan backup-destination requests into storage policy copy settings and adds them to a
 * plan. GetStoragePolicyInfoObject maps one PlanBackupDestination onto a StoragePolicyCopyInfo:
 * retention, extended retention, copy type, start time, storage pool, deduplication and snapshot
 * settings. It asks IsDeduplicationStorage to confirm the storage pool exists.
 * AddBackupDestinations first reads the plan's storage policy id and storage rules. With no rules,
 * it builds, checks and creates each copy on the plan's own storage policy. With rules, a region
 * is required: a rule already matching that region gets the new copies on its storage policy, and
 * otherwise a new rule holding every destination is written through a plan update.
 */
using GALLANIX.WebServer.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace GALLANIX.WebServer.Handlers.Plan
{
    public partial class CVServerPlanV3 : CVWebHandlerBase
    {
        /// <summary>
        /// Builds the copy description for one destination of plan planId. It throws
        /// HandlerException when the plan's storage policy id cannot be parsed, when the storage
        /// pool is unknown, or when a snap mapping is incomplete. Later steps overwrite values set
        /// by earlier ones, so the order of the blocks matters. For example, the snap-copy block at
        /// the end replaces the day and cycle retention chosen in the retention block.
        /// </summary>
        public AppMsg.StoragePolicyCopyInfo GetStoragePolicyInfoObject(CVModelsMsg.PlanBackupDestination backupDestination, int planId)
        {
            // Starting defaults that later branches may change: snap flag UNSET, DASH full on,
            // data aging on, useGlobalStoragePolicy UNSET, and archiver retention -1. Archiver
            // retention only changes to 0 on the mirror snap path. The empty StoragePolicyCopy
            // entity is filled in by the steps below.
            AppMsg.StoragePolicyCopyInfo storagePolicyCopyInfo = new AppMsg.StoragePolicyCopyInfo
            {
                isSnapCopy = AppMsg.FlagEnum.UNSET,
                dedupeFlags = new AppMsg.DedupeFlags
                {
                    enableDASHFull = AppMsg.FlagEnum.YES
                },
                extendedFlags = new AppMsg.StoragePolicyCopyExtendedFlags
                {
                    useGlobalStoragePolicy = AppMsg.FlagEnum.UNSET
                },
                retentionRules = new AppMsg.RetentionRules
                {
                    retentionFlags = new AppMsg.RetentionFlags
                    {
                        enableDataAging = AppMsg.FlagEnum.YES
                    },
                    retainArchiverDataForDays = -1L
                },
                StoragePolicyCopy = new CvEntitiesMsg.StoragePolicyCopyEntity()
            };

            // Item5 of the tuple from AppPlanGetEntityValueInfo is read as the storage policy id.
            // Any value that does not parse, such as null, empty or non-numeric text, is reported
            // as a missing plan rather than as a bad value.
            if (Int32.TryParse(this.PlanDBCtx.AppPlanGetEntityValueInfo(planId, ApiMsg.PlanEntities.storagePolicyId).Item5, out int spId))
            {
                storagePolicyCopyInfo.StoragePolicyCopy.storagePolicyId = spId;
            }
            else
            {
                throw new HandlerException(HandlerError.PLAN_DOES_NOT_EXIST, -1, "Plan does not exist", null, "GetStoragePolicyInfoObject", 485);
            }

            // The copy id is only set when nonzero, and the name only when non-empty. A null
            // planBackupDestination yields 0 and an empty string, so both are skipped.
            if ((backupDestination.planBackupDestination?.id ?? 0) != 0)
                storagePolicyCopyInfo.StoragePolicyCopy.copyId = backupDestination.planBackupDestination.id;

            if ((backupDestination.planBackupDestination?.name ?? string.Empty) != string.Empty)
                storagePolicyCopyInfo.StoragePolicyCopy.copyName = backupDestination.planBackupDestination.name;

            // Whenever issourceCopySet is true, sourceCopy is read without a null check. Its name
            // is always copied, while the id is copied only when its own flag is set.
            if (backupDestination.issourceCopySet)
            {
                storagePolicyCopyInfo.sourceCopy = new CvEntitiesMsg.StoragePolicyCopyEntity()
                {
                    copyName = backupDestination.sourceCopy.name
                };

                // A source copy named without an id is checked by its name.
                if (backupDestination.sourceCopy.isidSet)
                    storagePolicyCopyInfo.sourceCopy.copyId = backupDestination.sourceCopy.id;
            }

            // Example: retentionPeriodDays 14 on a non-snap copy gives 14 days and 1 cycle. On a
            // snap copy it gives 14 days and 0 cycles, with the job dependency check ignored and
            // job-based retention off. When the value is not set, a non-snap copy gets 30 days and
            // an unchanged cycle count. A snap copy in that case is handled later, in the snap
            // block.
            if (backupDestination.isretentionPeriodDaysSet)
            {
                storagePolicyCopyInfo.retentionRules.retainBackupDataForDays = backupDestination.retentionPeriodDays;
                if (backupDestination.isSnapCopy)
                {
                    storagePolicyCopyInfo.retentionRules.retainBackupDataForCycles = 0;
                    storagePolicyCopyInfo.retentionRules.retentionFlags.ignoreJobDependencyCheck = AppMsg.FlagEnum.YES;
                    storagePolicyCopyInfo.retentionRules.retentionFlags.jobBasedRetention = AppMsg.FlagEnum.NO;
                }
                else
                    storagePolicyCopyInfo.retentionRules.retainBackupDataForCycles = 1;

                // -1 days sets cycles to -1 as well, on both snap and non-snap copies. This
                // replaces the 0 or 1 chosen just above.
                if (backupDestination.retentionPeriodDays == -1)
                {
                    storagePolicyCopyInfo.retentionRules.retainBackupDataForCycles = -1;
                }
            }
            else if (!(backupDestination.isSnapCopy))
                storagePolicyCopyInfo.retentionRules.retainBackupDataForDays = 30;

            // The second and third rules are only read inside this guard. A request that sets only
            // the second or third rule, without the first rule or useExtendedRetentionRules, has
            // them ignored.
            if ((backupDestination.isfirstExtendedRetentionRuleSet || backupDestination.isuseExtendedRetentionRulesSet))
            {
                if (backupDestination.isfirstExtendedRetentionRuleSet)
                {
                    // Each rule the request supplies is converted on its own by
                    // GetExtendedRetentionRuleFromPlanRetentionRule into the matching slot.
                    storagePolicyCopyInfo.retentionRules.extendedRetentionRuleOne = GetExtendedRetentionRuleFromPlanRetentionRule(backupDestination.firstExtendedRetentionRule);
                }

                if (backupDestination.issecondExtendedRetentionRuleSet)
                {
                    storagePolicyCopyInfo.retentionRules.extendedRetentionRuleTwo = GetExtendedRetentionRuleFromPlanRetentionRule(backupDestination.secondExtendedRetentionRule);
                }

                if (backupDestination.isthirdExtendedRetentionRuleSet)
                {
                    storagePolicyCopyInfo.retentionRules.extendedRetentionRuleThree = GetExtendedRetentionRuleFromPlanRetentionRule(backupDestination.thirdExtendedRetentionRule);
                }

                if (backupDestination.isuseExtendedRetentionRulesSet)
                {
                    // An explicit false for useExtendedRetentionRules always replaces rule one
                    // with a disabled rule, even one converted just above. Rules two and three are
                    // replaced only when their is...Set flags report them as already assigned.
                    if (!backupDestination.useExtendedRetentionRules)
                    {
                        storagePolicyCopyInfo.retentionRules.extendedRetentionRuleOne = new AppMsg.ExtendedRetentionRule
                        {
                            isEnabled = AppMsg.FlagEnum.NO
                        };
                        if (storagePolicyCopyInfo.retentionRules.isextendedRetentionRuleTwoSet)
                            storagePolicyCopyInfo.retentionRules.extendedRetentionRuleTwo = new AppMsg.ExtendedRetentionRule
                            {
                                isEnabled = AppMsg.FlagEnum.NO
                            };
                        if (storagePolicyCopyInfo.retentionRules.isextendedRetentionRuleThreeSet)
                            storagePolicyCopyInfo.retentionRules.extendedRetentionRuleThree = new AppMsg.ExtendedRetentionRule
                            {
                                isEnabled = AppMsg.FlagEnum.NO
                            };
                    }
                }
            }

            // ALLFULLS maps to ALLDATA. Any other value makes a SELECTIVE copy with fixed
            // boundaries: weeks start Sunday, months start on day 1, days start at 12:00 AM.
            // MapPlanFullBackupTypeToSelectiveRule picks the rule. A request without the field
            // also gets ALLDATA.
            if (backupDestination.isbackupsToCopySet)
            {
                if (backupDestination.backupsToCopy == CVModelsMsg.PlanFullBackupType.ALLFULLS)
                    storagePolicyCopyInfo.copyType = AppMsg.CopyType.ALLDATA;
                else
                {
                    storagePolicyCopyInfo.copyType = AppMsg.CopyType.SELECTIVE;
                    storagePolicyCopyInfo.selectiveCopyRules = new AppMsg.SelectiveCopyRules
                    {
                        weekDayStartsOn = AppMsg.DayOfTheWeek.SUNDAY,
                        monthStartsOn = 1,
                        selectiveRule = MapPlanFullBackupTypeToSelectiveRule(backupDestination.backupsToCopy),
                        dayStartsAt = new AppMsg.DayStartsAt
                        {
                            amOrPm = AppMsg.AmOrPm.AM,
                            dayStartsHoursMinutes = new AppMsg.HoursMinutesSeconds
                            {
                                hours = 12,
                                seconds = 0,
                                minutes = 0
                            }
                        }
                    };
                }
            }
            else
            {
                storagePolicyCopyInfo.copyType = AppMsg.CopyType.ALLDATA;
            }

            // An explicit nonzero start time is used as given. A value of 0, even with its flag
            // set, falls through to the defaults. A snap copy gets -1. Every other copy gets the
            // current local time from DateTime.Now as Unix time.
            if (backupDestination.isbackupStartTimeSet && (backupDestination?.backupStartTime ?? 0) != 0)
            {
                storagePolicyCopyInfo.startTime = new CvEntitiesMsg.CVDate()
                {
                    time = backupDestination.backupStartTime
                };
            }
            else
            {
                if (backupDestination.isisSnapCopySet && backupDestination.isSnapCopy)
                {
                    storagePolicyCopyInfo.startTime = new CvEntitiesMsg.CVDate()
                    {
                        time = -1
                    };
                }
                else
                {
                    storagePolicyCopyInfo.startTime = new CvEntitiesMsg.CVDate()
                    {
                        time = DateTime.Now.ToUnixTime()
                    };
                }
            }

            // useGlobalPolicy is always created, so AddBackupDestinations can read its is...Set
            // flags without a null check. The id and name are copied only when the pool's own
            // flags are set.
            storagePolicyCopyInfo.useGlobalPolicy = new CvEntitiesMsg.StoragePolicyEntity();

            if (backupDestination.storagePool?.isidSet == true)
                storagePolicyCopyInfo.useGlobalPolicy.storagePolicyId = backupDestination.storagePool.id;

            if (backupDestination.storagePool?.isnameSet == true)
                storagePolicyCopyInfo.useGlobalPolicy.storagePolicyName = backupDestination.storagePool.name;

            // IsDeduplicationStorage gets the pool id (0 when there is no pool) and its name. Its
            // nullable result selects the case: null means the pool was not found, true turns on
            // the global dedup store and deduplication, and false sets useGlobalStoragePolicy
            // instead.
            var isDeduplicationStorage = this.IsDeduplicationStorage(new CVModelsMsg.IdName()
            {
                id = backupDestination.storagePool?.id ?? 0,
                name = backupDestination.storagePool?.name
            });

            if (isDeduplicationStorage == null) //verify that the given StoragePool does indeed exist
            {
                // A 404 with the pool id and name in the message, for example "Storage [12][] not
                // valid" when only id 12 was sent.
                throw new Services.HandlerException(
                    HttpStatusCode.NotFound,
                    new CVModelsMsg.GenericResp
                    {
                        errorMessage = String.Format("Storage [{0}][{1}] not valid", backupDestination.storagePool?.id, backupDestination.storagePool?.name),
                        errorCode = -1
                    },
                    "Invalid storage supplied",
                    "GetStoragePolicyInfoObject",
                    616);
            }

            // The enableDeduplication flag set here is what AddBackupDestinations later checks to
            // reject a pool that is already used by another copy of the same policy.
            if (isDeduplicationStorage == true)
            {
                storagePolicyCopyInfo.dedupeFlags.useGlobalDedupStore = AppMsg.FlagEnum.YES;
                storagePolicyCopyInfo.dedupeFlags.enableDeduplication = AppMsg.FlagEnum.YES;
            }
            else
            {
                storagePolicyCopyInfo.extendedFlags.useGlobalStoragePolicy = AppMsg.FlagEnum.YES;
            }

            // Snap settings apply only when isSnapCopy is both flagged as set and true. This is
            // the same condition as the start time -1 case above.
            if (backupDestination.isisSnapCopySet && backupDestination.isSnapCopy)
            {
                storagePolicyCopyInfo.isSnapCopy = AppMsg.FlagEnum.YES;
                if (backupDestination.iscopyTypeNameSet)
                {
                    // Flags set by each copy type name: MIRRORCOPY gets mirror, array replica and
                    // default replica. PRIMARYSNAPS gets array replica and default replica.
                    // SECONDARYSNAPS gets mirror and array replica but is not the default replica.
                    // OTHERS gets only array replica. CLOUDCOPY leaves all flags unchanged.
                    switch (backupDestination.copyTypeName)
                    {
                        case CVModelsMsg.PlanCopyTypeName.MIRRORCOPY:
                            storagePolicyCopyInfo.isMirrorCopy = AppMsg.FlagEnum.YES;
                            storagePolicyCopyInfo.extendedFlags.arrayReplicaCopy = AppMsg.FlagEnum.YES;
                            storagePolicyCopyInfo.extendedFlags.defaultReplicaCopy = AppMsg.FlagEnum.YES;
                            break;
                        case CVModelsMsg.PlanCopyTypeName.PRIMARYSNAPS:
                            //already snap copy default
                            storagePolicyCopyInfo.extendedFlags.arrayReplicaCopy = AppMsg.FlagEnum.YES;
                            storagePolicyCopyInfo.extendedFlags.defaultReplicaCopy = AppMsg.FlagEnum.YES;
                            break;
                        case CVModelsMsg.PlanCopyTypeName.SECONDARYSNAPS:
                            storagePolicyCopyInfo.isMirrorCopy = AppMsg.FlagEnum.YES;
                            storagePolicyCopyInfo.extendedFlags.arrayReplicaCopy = AppMsg.FlagEnum.YES;
                            break;
                        case CVModelsMsg.PlanCopyTypeName.OTHERS:
                            storagePolicyCopyInfo.extendedFlags.arrayReplicaCopy = AppMsg.FlagEnum.YES;
                            break;
                        case CVModelsMsg.PlanCopyTypeName.CLOUDCOPY:
                            //cloud copy wont be here
                            break;
                    }
                }
                else
                {
                    //DEFAULTS
                    storagePolicyCopyInfo.extendedFlags.useOfflineArrayReplication = AppMsg.FlagEnum.YES;
                    // Without a copy type name, offline array replication, array replica and
                    // default replica are all turned on.
                    storagePolicyCopyInfo.extendedFlags.arrayReplicaCopy = AppMsg.FlagEnum.YES;
                    storagePolicyCopyInfo.extendedFlags.defaultReplicaCopy = AppMsg.FlagEnum.YES;
                }

                if (backupDestination.isisMirrorCopySet && backupDestination.isMirrorCopy)
                {
                    // A mirror copy keeps no time-based data. Days, cycles and archiver days are
                    // all 0, and retention becomes job-based with the dependency check on. This
                    // replaces any retentionPeriodDays set earlier. The switch above can also set
                    // isMirrorCopy to YES, but only the request's isMirrorCopy flag zeroes
                    // retention.
                    storagePolicyCopyInfo.isMirrorCopy = AppMsg.FlagEnum.YES;
                    storagePolicyCopyInfo.retentionRules.retainBackupDataForDays = 0;
                    storagePolicyCopyInfo.retentionRules.retainBackupDataForCycles = 0;
                    storagePolicyCopyInfo.retentionRules.retainArchiverDataForDays = 0;
                    storagePolicyCopyInfo.retentionRules.retentionFlags.ignoreJobDependencyCheck = AppMsg.FlagEnum.NO;
                    storagePolicyCopyInfo.retentionRules.retentionFlags.jobBasedRetention = AppMsg.FlagEnum.YES;
                }
                else
                {
                    // With neither retention days nor recovery points, the snap copy gets 30 days
                    // and 0 cycles on day-based retention.
                    if (!backupDestination.isretentionPeriodDaysSet && !backupDestination.issnapRecoveryPointsSet)
                    {
                        //30 days for DAYS and 0 cycles for snap copy
                        storagePolicyCopyInfo.retentionRules.retainBackupDataForDays = 30;
                        storagePolicyCopyInfo.retentionRules.retainBackupDataForCycles = 0;
                        storagePolicyCopyInfo.retentionRules.retentionFlags.ignoreJobDependencyCheck = AppMsg.FlagEnum.YES;
                        storagePolicyCopyInfo.retentionRules.retentionFlags.jobBasedRetention = AppMsg.FlagEnum.NO;
                    }
                    // With only recovery points, for example snapRecoveryPoints 5, the result is
                    // jobs 5, cycles 1 and job-based retention. When retentionPeriodDays is set,
                    // neither branch runs, and the values from the retention block stand.
                    if (!backupDestination.isretentionPeriodDaysSet && backupDestination.issnapRecoveryPointsSet)
                    {
                        storagePolicyCopyInfo.retentionRules.jobs = backupDestination.snapRecoveryPoints;
                        storagePolicyCopyInfo.retentionRules.retainBackupDataForCycles = 1;
                        storagePolicyCopyInfo.retentionRules.retentionFlags.jobBasedRetention = AppMsg.FlagEnum.YES;
                        storagePolicyCopyInfo.retentionRules.retentionFlags.ignoreJobDependencyCheck = AppMsg.FlagEnum.NO;
                    }
                }

                // Each mapping goes into one of two lists by vendor. ARRAY becomes a region map
                // matched by names only. MMSM becomes a replica pair carrying both the ids, cast
                // to uint, and the names. Any other vendor value is skipped without an error.
                if (backupDestination.ismappingsSet)
                {
                    List<AppMsg.CopyAppRegionMap> copyAppRegionMaps = new List<AppMsg.CopyAppRegionMap>(); //for array
                    List<AppMsg.MMSMArrayReplicaPair> MMSMArrayReplicaPairs = new List<AppMsg.MMSMArrayReplicaPair>(); //for mmsm

                    foreach (var mapping in backupDestination.mappings)
                    {
                        // A mapping must have vendor, source and target all set. Otherwise the
                        // whole request fails with 404 before any list is assigned.
                        if (!(mapping.isvendorSet && mapping.issourceSet) || !mapping.istargetSet)
                            throw new Services.HandlerException(
                                HttpStatusCode.NotFound,
                                new CVModelsMsg.GenericResp
                                {
                                    errorMessage = "Snap copy mapping vendor or source or target not specified",
                                    errorCode = -1
                                },
                                "Invalid mapping supplied",
                                "GetStoragePolicyInfoObject",
                                706);

                        switch (mapping.vendor)
                        {
                            case CVModelsMsg.SnapshotCopyMappingVendors.ARRAY:
                                copyAppRegionMaps.Add(new AppMsg.CopyAppRegionMap
                                {
                                    sourceRegion = mapping.source.name, //match against name only
                                    destinationRegion = mapping.target.name //match against name only
                                });
                                break;
                            case CVModelsMsg.SnapshotCopyMappingVendors.MMSM:
                                MMSMArrayReplicaPairs.Add(new AppMsg.MMSMArrayReplicaPair
                                {
                                    srcArray = new AppMsg.IdName
                                    {
                                        id = (uint)mapping.source.id, //match id
                                        name = mapping.source.name //match name
                                    },
                                    tgtArray = new AppMsg.IdName
                                    {
                                        id = (uint)mapping.target.id, //match id
                                        name = mapping.target.name //match name
                                    }
                                });
                                break;
                        }
                    }
                    // A list is assigned only when it has entries, so a set but empty mappings
                    // collection leaves regionMap and replPairList untouched.
                    if (copyAppRegionMaps.Count > 0)
                        storagePolicyCopyInfo.regionMap = copyAppRegionMaps;
                    if (MMSMArrayReplicaPairs.Count > 0)
                        storagePolicyCopyInfo.replPairList = MMSMArrayReplicaPairs;
                }
            }

            // The caller still has to create the copy. This method only builds the description and
            // reads plan and storage data.
            return storagePolicyCopyInfo;
        }

        /// <summary>
        /// Adds every destination in the request to plan planId and returns one response for all of
        /// them. Copies are created one at a time inside the loops. If a later destination fails
        /// validation, the earlier ones have already been passed to
        /// CreateStoragePolicyForBackupDestination.
        /// </summary>
        public CVModelsMsg.PlanBackupDestinationResp AddBackupDestinations(CVModelsMsg.CreatePlanBackupDestinations destinations, int planId)
        {
            // This repeats the storage policy lookup that GetStoragePolicyInfoObject does. spId is
            // needed here to read the existing copies and the valid snap source copies.
            if (!Int32.TryParse(this.PlanDBCtx.AppPlanGetEntityValueInfo(planId, ApiMsg.PlanEntities.storagePolicyId).Item5, out int spId))
            {
                throw new HandlerException(HandlerError.PLAN_DOES_NOT_EXIST, -1, "Plan does not exist", null, "AddBackupDestinations", 751);
            }

            ApiMsg.GenericResp planResponse = new ApiMsg.GenericResp();
            // The plan's storage rules decide the path. No rules means copies go straight onto
            // spId. Any rules means the request must name a region.
            ApiMsg.PlanRulesInfoResp planRulesInfoResp = this.PlanDBCtx.GetPlanStorageRules(planId, this.WebSessionUser.userId, this.WebSessionLocale.localeId, true);

            if (!planRulesInfoResp.isrulesSet)
            {
                CVModelsMsg.PlanBackupDestinationResp backupDestinationResp = new CVModelsMsg.PlanBackupDestinationResp();
                // The existing copies are read once before the loop. Copies created during the
                // loop are not added, so the pool-in-use and default-replica checks compare only
                // against copies that existed before this request.
                List<AppMsg.StoragePolicyCopyInfo> copyInfoList = PlanDBCtx.GetStoragePolicyDetails(planId, spId).copy;

                foreach (var backupDestination in destinations.destinations)
                {
                    // GetPlanBackupDestinationObject converts the create-request item into the
                    // PlanBackupDestination shape that GetStoragePolicyInfoObject expects.
                    AppMsg.StoragePolicyCopyInfo storagePolicyInfo = this.GetStoragePolicyInfoObject(GetPlanBackupDestinationObject(backupDestination), planId);

                    // A deduplication pool may back only one copy of the policy. The match uses
                    // the pool id when it was given, otherwise the name with a current-culture
                    // comparison. With neither given, the check passes.
                    if ((storagePolicyInfo.dedupeFlags != null) && (storagePolicyInfo.dedupeFlags.enableDeduplication == AppMsg.FlagEnum.YES))
                    {
                        bool spExistsAlready = false;
                        if (storagePolicyInfo.useGlobalPolicy.isstoragePolicyIdSet)
                            spExistsAlready = copyInfoList.Any(p => p.useGlobalPolicy?.storagePolicyId == storagePolicyInfo.useGlobalPolicy.storagePolicyId);
                        else if (storagePolicyInfo.useGlobalPolicy.isstoragePolicyNameSet)
                            spExistsAlready = copyInfoList.Any(p => String.Equals(p.useGlobalPolicy?.storagePolicyName, storagePolicyInfo.useGlobalPolicy.storagePolicyName, StringComparison.CurrentCulture));

                        if (spExistsAlready)
                            throw new HandlerException(HandlerError.PLAN_DOES_NOT_EXIST, -1, "Provided StoragePool already in use for this Plan", null, "AddBackupDestinations", 777);
                    }

                    // A snap copy's source must appear among the copies that
                    // GetSourceCopiesForSnapReplicaCopy returns for spId, matched by id first and
                    // then by name. If the source is set but matches nothing, the request is
                    // rejected.
                    if (storagePolicyInfo.isisSnapCopySet && (storagePolicyInfo.isSnapCopy == AppMsg.FlagEnum.YES))
                    {
                        //sanity check sourceCopyId and check there isn't a default Snap Replica Copy already existing
                        var validSourceCopiesList = new CVWebHandlerStorage().GetSourceCopiesForSnapReplicaCopy(this.WebSessionUser.userId, this.WebSessionLocale.localeId, spId).copy;
                        var isValidSourceId = false;
                        if (storagePolicyInfo.issourceCopySet)
                        {
                            if (storagePolicyInfo.sourceCopy.iscopyIdSet)
                                isValidSourceId = validSourceCopiesList.Any(p => p.StoragePolicyCopy.copyId == storagePolicyInfo.sourceCopy.copyId);
                            else if (storagePolicyInfo.sourceCopy.iscopyNameSet)
                                isValidSourceId = validSourceCopiesList.Any(p => String.Equals(p.StoragePolicyCopy?.copyName, storagePolicyInfo.sourceCopy.copyName, StringComparison.CurrentCulture));

                            if (!isValidSourceId)
                                throw new HandlerException(HandlerError.PLAN_DOES_NOT_EXIST, -1, "Provided source for snap copy cannot be used for this Plan", null, "AddBackupDestinations", 793);
                        }
                        // Only one copy should carry the default replica flag. When an existing
                        // snap copy already has it, the new copy is demoted to non-default.
                        if (copyInfoList.Exists(cpy => (cpy.extendedFlags.defaultReplicaCopy == AppMsg.FlagEnum.YES && cpy.isSnapCopy == AppMsg.FlagEnum.YES))) //if Snap Replica Copy already exists
                            storagePolicyInfo.extendedFlags.defaultReplicaCopy = AppMsg.FlagEnum.NO;

                        // The same demotion applies to a mirror copy when an existing mirror copy
                        // is already the default replica.
                        if (storagePolicyInfo.isisMirrorCopySet && storagePolicyInfo.isMirrorCopy == AppMsg.FlagEnum.YES)
                        {
                            //if the default isMirrorCopy already exists, lowkey
                            if (copyInfoList.Exists(cpy => (cpy.extendedFlags.defaultReplicaCopy == AppMsg.FlagEnum.YES && cpy.isMirrorCopy == AppMsg.FlagEnum.YES)))
                                storagePolicyInfo.extendedFlags.defaultReplicaCopy = AppMsg.FlagEnum.NO;
                        }
                    }

                    // The request's backupDestinationName becomes the copy name.
                    // backupDestinationResp is passed by ref to every call and returned after the
                    // loop.
                    var createStoragePolicyCopyReq = new AppMsg.CreateStoragePolicyCopyReq
                    {
                        copyName = backupDestination.backupDestinationName,
                        storagePolicyCopyInfo = storagePolicyInfo
                    };
                    this.CreateStoragePolicyForBackupDestination(createStoragePolicyCopyReq, ref backupDestinationResp);
                }

                return backupDestinationResp;
            }
            else
            {
                // Once a plan has region rules, a copy cannot be placed without a region. A
                // missing region, or a region with neither id nor name set, returns 400.
                if (destinations.region == null || (!destinations.region.isidSet && !destinations.region.isnameSet))
                {
                    var errorMessage = "Region details are not specified for a plan which has storage regions configured";
                    throw new Services.HandlerException(HttpStatusCode.BadRequest,
                        new CVModelsMsg.GenericResp { errorCode = -1, errorMessage = errorMessage },
                        errorMessage,
                        "AddBackupDestinations",
                        822);
                }

                // Only the first region of each rule is compared, by id or by case-sensitive name.
                // When several rules match, the first match supplies the storage policy id.
                if (planRulesInfoResp.rules.Exists(rule => (rule.regions.region[0].regionId == destinations.region.id || rule.regions.region[0].regionName.Equals(destinations.region.name))))
                {
                    //Rule exists for region and StoragePolicy. Update Copy for StoragePolicy

                    var storagePolicyIdForRegion = planRulesInfoResp.rules.Where(rule => (rule.regions.region[0].regionId == destinations.region.id
                        || rule.regions.region[0].regionName.Equals(destinations.region.name))).FirstOrDefault().storage.storagePolicy.storagePolicyId;
                    // From here the flow mirrors the no-rule path, except that the region rule's
                    // storage policy replaces spId everywhere.
                    CVModelsMsg.PlanBackupDestinationResp backupDestinationResp = new CVModelsMsg.PlanBackupDestinationResp();
                    // These are the copies of the first rule using the region's storage policy,
                    // taken from the rules already loaded rather than read again from the
                    // database.
                    List<AppMsg.StoragePolicyCopyInfo> copyInfoList = planRulesInfoResp.rules.Where(rule => rule.storage.storagePolicy.storagePolicyId == storagePolicyIdForRegion).FirstOrDefault()?.storage.copy;

                    foreach (var backupDestination in destinations.destinations)
                    {
                        AppMsg.StoragePolicyCopyInfo storagePolicyInfo = this.GetStoragePolicyInfoObject(GetPlanBackupDestinationObject(backupDestination), planId);
                        // This overrides the plan-level storage policy id set by
                        // GetStoragePolicyInfoObject, so the copy is created under the region's
                        // policy.
                        storagePolicyInfo.StoragePolicyCopy.storagePolicyId = storagePolicyIdForRegion;

                        // The pool-in-use rule is the same as in the no-rule path, checked against
                        // the region policy's copies.
                        if ((storagePolicyInfo.dedupeFlags != null) && (storagePolicyInfo.dedupeFlags.enableDeduplication == AppMsg.FlagEnum.YES))
                        {
                            bool spExistsAlready = false;
                            if (storagePolicyInfo.useGlobalPolicy.isstoragePolicyIdSet)
                                spExistsAlready = copyInfoList.Any(p => p.useGlobalPolicy?.storagePolicyId == storagePolicyInfo.useGlobalPolicy.storagePolicyId);
                            else if (storagePolicyInfo.useGlobalPolicy.isstoragePolicyNameSet)
                                spExistsAlready = copyInfoList.Any(p => String.Equals(p.useGlobalPolicy?.storagePolicyName, storagePolicyInfo.useGlobalPolicy.storagePolicyName, StringComparison.CurrentCulture));

                            if (spExistsAlready)
                                throw new HandlerException(HandlerError.PLAN_DOES_NOT_EXIST, -1, "Provided StoragePool already in use for this Plan", null, "AddBackupDestinations", 863);
                        }

                        if (storagePolicyInfo.isisSnapCopySet && (storagePolicyInfo.isSnapCopy == AppMsg.FlagEnum.YES))
                        {
                            //sanity check sourceCopyId and check there isn't a default Snap Replica Copy already existing
                            var validSourceCopiesList = new CVWebHandlerStorage().GetSourceCopiesForSnapReplicaCopy(this.WebSessionUser.userId, this.WebSessionLocale.localeId, storagePolicyIdForRegion).copy;
                            var isValidSourceId = false;
                            if (storagePolicyInfo.issourceCopySet)
                            {
                                if (storagePolicyInfo.sourceCopy.iscopyIdSet)
                                    isValidSourceId = validSourceCopiesList.Any(p => p.StoragePolicyCopy.copyId == storagePolicyInfo.sourceCopy.copyId);
                                else if (storagePolicyInfo.sourceCopy.iscopyNameSet)
                                    isValidSourceId = validSourceCopiesList.Any(p => String.Equals(p.StoragePolicyCopy?.copyName, storagePolicyInfo.sourceCopy.copyName, StringComparison.CurrentCulture));

                                if (!isValidSourceId)
                                    throw new HandlerException(HandlerError.PLAN_DOES_NOT_EXIST, -1, "Provided sourceCopy for snap copy cannot be used for this Plan", null, "AddBackupDestinations", 880);
                            }

                            // The default-replica demotion works as before, but the copies are
                            // found again through the rules. `== true` treats a missing rule or
                            // copy list as "no default exists".
                            if (planRulesInfoResp.rules.Where(rule => rule.storage.storagePolicy.storagePolicyId == storagePolicyIdForRegion).FirstOrDefault()?.storage.copy.Exists(cpy => (cpy.extendedFlags.defaultReplicaCopy == AppMsg.FlagEnum.YES
                                && cpy.isSnapCopy == AppMsg.FlagEnum.YES)) == true) //if Snap Replica Copy already exists
                                storagePolicyInfo.extendedFlags.defaultReplicaCopy = AppMsg.FlagEnum.NO;

                            if (storagePolicyInfo.isisMirrorCopySet && storagePolicyInfo.isMirrorCopy == AppMsg.FlagEnum.YES)
                            {
                                //if the default isMirrorCopy already exists, lowkey
                                if (planRulesInfoResp.rules.Where(rule => rule.storage.storagePolicy.storagePolicyId == storagePolicyIdForRegion).FirstOrDefault()?.storage.copy.Exists(cpy => (cpy.extendedFlags.defaultReplicaCopy == AppMsg.FlagEnum.YES
                                    && cpy.isMirrorCopy == AppMsg.FlagEnum.YES)) == true)
                                    storagePolicyInfo.extendedFlags.defaultReplicaCopy = AppMsg.FlagEnum.NO;
                            }
                        }

                        var createStoragePolicyCopyReq = new AppMsg.CreateStoragePolicyCopyReq
                        {
                            copyName = backupDestination.backupDestinationName,
                            storagePolicyCopyInfo = storagePolicyInfo
                        };
                        this.CreateStoragePolicyForBackupDestination(createStoragePolicyCopyReq, ref backupDestinationResp);
                    }

                    return backupDestinationResp;
                }
                else
                {
                    //If Rule doesn't exist for region and StoragePolicy, create 1 entry in plan.storageRules; planSmory.storageRules
                    ApiMsg.UpdatePlanReq updatePlanReq = new ApiMsg.UpdatePlanReq();
                    // Reads the summary of only this plan, to use as the base of the update. No
                    // summary means the plan id is rejected.
                    ApiMsg.GetPlanSummaryResp getPlanSummaryResp = this.PlanDBCtx.AppPlanGetSummaryListV2(ApiMsg.PlanType.REPLICATION, ApiMsg.PlanSubtype._NONE, this.WebSessionUser.userId, false, true, true, false, 0, 0, -1, this.WebSessionLocale.localeId, new List<int> { planId });

                    if (getPlanSummaryResp.isplansSet)
                    {
                        updatePlanReq.summary = getPlanSummaryResp.plans.FirstOrDefault();
                    }
                    else
                    {
                        throw new HandlerException(HandlerError.PLAN_DOES_NOT_EXIST, -1, "Incorrect PlanId supplied", null, "AddBackupDestinations", 912);
                    }

                    // Adds one new rule after the existing ones. Example: a plan named Gold with 2
                    // rules gets rank 3 and rule name "Gold_Rule_3". Every destination in the
                    // request goes into this single rule's copy list.
                    updatePlanReq.storageRules = new ApiMsg.PlanRulesInfoResp
                    {
                        rules = new List<ApiMsg.PlanRuleInfo> { new ApiMsg.PlanRuleInfo
                            {
                                rank = planRulesInfoResp.rules.Count + 1,
                                regions = new ApiMsg.RegionList
                                {
                                    region = new List<CvEntitiesMsg.RegionEntity>()
                                },
                                rule = new CvEntitiesMsg.PlanRuleEntity
                                {
                                    ruleName = $"{updatePlanReq.summary.plan.planName}_Rule_{planRulesInfoResp.rules.Count + 1}"
                                },
                                storage = new AppMsg.StoragePolicyInfoResp
                                {
                                    enableBackupCopy = true,
                                    storagePolicy = new CvEntitiesMsg.StoragePolicyEntity(),
                                    copy = new List<AppMsg.StoragePolicyCopyInfo>()
                                }
                            }
                        }
                    };
                    List<CVModelsMsg.IdName> destinationsCreated = new List<CVModelsMsg.IdName>();

                    foreach (var destination in destinations.destinations)
                    {
                        // This path checks only that each pool exists. It builds copies with
                        // GetStorageCopyPolicyInfoFromCreateBackupDestination instead of
                        // GetStoragePolicyInfoObject, and the pool-in-use and snap source checks
                        // above are not run.
                        var isDeduplicationStorage = this.IsDeduplicationStorage(destination.storagePool);

                        if (isDeduplicationStorage == null) //verify that the given StoragePool does indeed exist
                        {
                            throw new Services.HandlerException(HttpStatusCode.NotFound,
                                new CVModelsMsg.GenericResp { errorMessage = String.Format("Storage [{0}][{1}] not valid", destination.storagePool?.id, destination.storagePool?.name), errorCode = -1 },
                                "Invalid storage supplied",
                                "AddBackupDestinations",
                                944);
                        }

                        updatePlanReq.storageRules.rules[0].storage.copy.Add(GetStorageCopyPolicyInfoFromCreateBackupDestination(destination, isDeduplicationStorage.Value));
                        // Only names are recorded, since the copies are created later by
                        // UpdatePlan and no ids exist yet.
                        destinationsCreated.Add(new CVModelsMsg.IdName
                        {
                            name = destination.backupDestinationName
                        });
                    }
                    // The first destination in request order becomes the rule's default copy and
                    // is forced to ALLDATA, whatever the builder chose for it.
                    if (updatePlanReq.storageRules.rules[0].storage.copy.Count > 0)
                    {
                        updatePlanReq.storageRules.rules[0].storage.copy.FirstOrDefault().copyType = AppMsg.CopyType.ALLDATA;
                        updatePlanReq.storageRules.rules[0].storage.copy.FirstOrDefault().isDefault = AppMsg.FlagEnum.YES;
                    }

                    // Without a region name, both values fall back to "REGION". When an id is set,
                    // the lookup by id replaces both names. Example: id 7 alone takes the names
                    // from region 7, while name "east" alone uses "east" for both.
                    var regionName = destinations.region.name ?? "REGION";
                    var regionDisplayName = destinations.region.name ?? "REGION";
                    if (destinations.region.isidSet)
                    {
                        //Get Region details if only ID specified
                        ApiMsg.RegionResp regionGetResp = new Region().GetRegions(destinations.region.id);
                        regionName = regionGetResp.regions[0].regionEntity.regionName;
                        regionDisplayName = regionGetResp.regions[0].regionEntity.displayName;
                    }
                    // regionId is copied from the request even when only a name was given, so it
                    // then holds the default value of the id field.
                    updatePlanReq.storageRules.rules[0].regions.region.Add(
                        new CvEntitiesMsg.RegionEntity
                        {
                            regionId = destinations.region.id,
                            regionName = regionName
                        }
                    );

                    // The region's display name becomes the name of the new rule's storage policy.
                    updatePlanReq.storageRules.rules[0].storage.storagePolicy.storagePolicyName = regionDisplayName;

                    // The whole plan update, including the new rule and its copies, is handed to
                    // CVEdgePlanV2.UpdatePlan, and nothing is created one by one here.
                    CVEdgePlanV2 cvEdgePlanV2 = new CVEdgePlanV2();
                    cvEdgePlanV2.UpdatePlan(updatePlanReq, Entity.OperationFlag.PrependEntityNamesWithPlanName, AppMsg.ListPropertyLevels.full, -1, -1, false);

                    // Unlike the other two paths, the response lists only the destination names,
                    // without ids.
                    return new CVModelsMsg.PlanBackupDestinationResp
                    {
                        planBackupDestination = destinationsCreated
                    };
                }
            }
        }
    }
}
