/*
 * Supplies the shared plan-definition machinery: a null plan with no entity lists, and a generic
 * base that layers a derived plan's own required and forbidden lists on top of a base plan type.
 * Each public entity property builds a new base plan instance, unions its list with the derived
 * list into a fresh set, and returns that set. Callers therefore get results without duplicates
 * and can change them without affecting the plan. The non-generic CVPlanDefinition fixes the base
 * to the null plan, and a static table maps plan subtypes to integer lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace GALLANIX.WebServer.Handlers.Plan
{
    //
    // defines plan with no attributes applicable
    //
    internal class CVPlanNull : IPlanDefinition
    {
        /// <summary>
        /// Acts as the root of the base-plan chain; the generic base skips its null lists when
        /// merging.
        /// </summary>
        public ApiMsg.PlanSubtype Id => ApiMsg.PlanSubtype.CVPlanNULL;
        public ApiMsg.PlanSubtype BaseId => ApiMsg.PlanSubtype.CVPlanNULL;
        public IEnumerable<ApiMsg.PlanEntities> RequiredEntities => null;
        public IEnumerable<ApiMsg.PlanEntities> ForbiddenEntities => null;
        public IEnumerable<ApiMsg.PlanEntities> PossibleEntities => null;
    }


    //
    // defines the base functionality for all plan types
    //
    internal abstract class CVPlanDefinition<Base> : IPlanDefinition where Base : IPlanDefinition, new()
    {
        //
        // identifier of the plan
        //
        public abstract ApiMsg.PlanSubtype                  Id                      { get; }
        //
        //  entities required for plan
        //
        protected abstract IEnumerable<ApiMsg.PlanEntities> RequiredEntitiesList    { get; }
        //
        //  entities forbidden for plan
        //
        protected abstract IEnumerable<ApiMsg.PlanEntities> ForbiddenEntitiesList   { get; }

        /// <summary>
        /// Creates a new base plan instance on every read, which the new() constraint on Base
        /// allows.
        /// </summary>
        public ApiMsg.PlanSubtype                           BaseId                  { get => new Base().Id; }
        //
        //  entities required for plan
        //
        public IEnumerable<ApiMsg.PlanEntities>             RequiredEntities
        {
            get
            {
                // A set removes duplicates: a base listing Client and a derived list of Client and
                // Storage yield two entries, not three.
                var r = new HashSet<ApiMsg.PlanEntities>();
                var b = new Base().RequiredEntities;

                // Base entries are added first, then the derived list; a null list is skipped
                // rather than treated as an error.
                if (b != null) foreach (var a in b) r.Add(a);
                if (RequiredEntitiesList != null) foreach (var a in RequiredEntitiesList) r.Add(a);

                return r;
            }
        }
        //
        //  entities forbidden for plan
        //
        public IEnumerable<ApiMsg.PlanEntities>             ForbiddenEntities
        {
            get
            {
                var r = new HashSet<ApiMsg.PlanEntities>();
                // Same merge as RequiredEntities, applied to forbidden entities, with a new set
                // built on every read.
                var b = new Base().ForbiddenEntities;

                if (b != null) foreach (var a in b) r.Add(a);
                if (ForbiddenEntitiesList != null) foreach (var a in ForbiddenEntitiesList) r.Add(a);

                return r;
            }
        }
        //
        //  entities allowed for plan
        //
        public IEnumerable<ApiMsg.PlanEntities> PossibleEntities
        {
            get
            {
                // Returns every PlanEntities value without removing required or forbidden ones, so
                // possible entities are the same for every plan.
                return Enum.GetValues(typeof(ApiMsg.PlanEntities)).Cast<ApiMsg.PlanEntities>();
            }
        }

        /// <summary>
        /// Keys are plan subtypes cast to int. As a static member of a generic class, one table
        /// exists per closed base type. Several lists overlap: the Snap list contains every value
        /// of the CVPlanServer, CVPlanServer2 and CVPlanDatabase lists.
        /// </summary>
        protected static Dictionary<int, List<int>> PlanAppTypeMap { get; } = new Dictionary<int, List<int>>
        {
            // Database
              { (int)ApiMsg.PlanSubtype.CVPlanDatabase,         new List<int>{ 22, 80, 81, 135
                                                                        }
            }
            // Snap
            , { (int)ApiMsg.PlanSubtype.CVPlanSnap,             new List<int>{ 11, 33, 34, 42, 43, 19, 20, 17, 18, 21, 29, 38, 36, 63, 64, 74
                                                                             , 106, 134, 22, 80, 81, 135
                                                                        }
            }
            // Server
            , { (int)ApiMsg.PlanSubtype.CVPlanServer2,          new List<int>{ 33, 106, 134
                                                                        }
            }
            // File System
            , { (int)ApiMsg.PlanSubtype.CVPlanServer,           new List<int>{ 11, 33, 34, 42, 43, 19, 20, 17, 18, 21, 29, 38, 36, 63, 64, 74
                                                                        }
            }
            // VSA Replication
            , { (int)ApiMsg.PlanSubtype.CVPlanVSAReplication,   new List<int>{ 106
                                                                        }
            }
            // VSA Server
            , { (int)ApiMsg.PlanSubtype.CVPlanVSAServer,        new List<int>{ 106
                                                                        }
            }
            // User Mailbox
            , { (int)ApiMsg.PlanSubtype.CVPlanExchangeUser,     new List<int>{ 137
                                                                        }
            }
            // Exchange Journal
            , { (int)ApiMsg.PlanSubtype.CVPlanExchangeJournal,  new List<int>{ 137
                                                                        }
            }
            // FSiBMiVTL
            , { (int)ApiMsg.PlanSubtype.CVPlanFSIBMiVTL,        new List<int>{ 38
                                                                        }
            }
        };
    }


    //
    // defines the base functionality for all plan types without a base plan
    //
    internal abstract class CVPlanDefinition : CVPlanDefinition<CVPlanNull>
    {

    }
}
