/*
 * Handles the users associated with a plan. It copies the user list between create and update
 * requests, reports whether an update carries users, and resolves those users when a plan is
 * created or updated. CopyDefinition dispatches on the runtime type of its source to one of three
 * private overloads, and each one writes into the laptop section of the destination update. Create
 * and Update both go through CreateOrUpdate. That method sends the list through ProcessMessage as
 * a reset request and replaces it with the resolved entries, or clears it and records an error on
 * failure.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;


namespace GALLANIX.WebServer.Handlers.Plan
{
    internal class PlanEntity_Users : PlanEntityImpl
    {
        /// <summary>
        /// Fixed-width tag placed in each log line written by this entity.
        /// </summary>
        private const string _entity_ = "users    ";
        public override ApiMsg.PlanEntities     Id              => ApiMsg.PlanEntities.Users;
        public override string                  AttributeName   => string.Empty;
        public override CvEntitiesMsg.EntityType EntityType     => CvEntitiesMsg.EntityType.ENTITY_USER;
        
        //
        // bi-directional copying of plan definitions
        //
        private bool _CopyDefinition(ApiMsg.UpdatePlanReq update, ApiMsg.CreatePlanReq create)
        {
            var res = true;

            // A create request without a laptop section clears the whole laptop section of the
            // update, including settings other than users.
            if (create.plan.laptop != null)
            {
                if (update.laptop == null)
                    update.laptop = new ApiMsg.UpdatePlanLaptopInfo();
            
                // When the create request has no users block, the update's users block is left as
                // it was.
                if (create.plan.laptop.users != null)
                {
                    // A new users block defaults to an ADD operation; an existing block keeps its
                    // operation type and only gets its list replaced.
                    if (update.laptop.users == null)
                        update.laptop.users = new ApiMsg.UpdatePlanUsers() { userOperationType = AppMsg.ListOperationType.ADD };

                    // The list is shared by reference with the create request, so later changes
                    // made through either request are seen by both.
                    if (create.plan.laptop.users.users != null)
                        update.laptop.users.users = create.plan.laptop.users.users;
                    else
                        update.laptop.users.users = null;
                }
            }
            else
                update.laptop = null;
            // Always true; CopyDefinition reports failure only when no overload matches.
            return res;
        }


        /// <summary>
        /// Copies the whole users block from another update by reference, including its operation
        /// type. A source without a laptop section clears the destination's laptop section.
        /// </summary>
        private bool _CopyDefinition(ApiMsg.UpdatePlanReq dest, ApiMsg.UpdatePlanReq source)
        {
            var res = true;

            if (source.laptop != null)
            {
                if (dest.laptop == null)
                    dest.laptop = new ApiMsg.UpdatePlanLaptopInfo();

                dest.laptop.users = source.laptop.users;
            }
            else
                dest.laptop = null;
            return res;
        }


        /// <summary>
        /// Installs a bare users block as the destination's users, creating the laptop section if
        /// needed. It returns true only when this entity's Id is Users.
        /// </summary>
        private bool _CopyDefinition(ApiMsg.UpdatePlanReq dest, ApiMsg.UpdatePlanUsers source)
        {
            var res = false;

            if (Id == ApiMsg.PlanEntities.Users)
            {
                if (dest.laptop == null)
                    dest.laptop = new ApiMsg.UpdatePlanLaptopInfo();

                dest.laptop.users = source;
                res = true;
            }
            return res;
        }


        public override bool CopyDefinition(ApiMsg.UpdatePlanReq dest, object src)
        {
            // Pattern matching picks the overload by the source's runtime type; a null source or
            // any other type falls through to false.
            var res = src is ApiMsg.CreatePlanReq   src_create  ? _CopyDefinition(dest, src_create):
                      src is ApiMsg.UpdatePlanReq   src_update  ? _CopyDefinition(dest, src_update):
                      src is ApiMsg.UpdatePlanUsers src_users   ? _CopyDefinition(dest, src_users):
                                                                  false;

            if (!res)
            {
                // The log label prefers the plan id, then the plan name when the id is 0, and
                // *new* when the destination has no summary plan. For example, planId 0 with the
                // name Gold logs [Gold].
                var name = dest?.summary?.plan == null ? "*new*" : dest.summary.plan.planId != 0 ? dest.summary.plan.planId.ToString() :  dest.summary.plan.planName;
                Logger.Write(Services.Severity.ERROR, $"[{name}]:[{_entity_}]: unable to set plan user associations. bad request type {src?.GetType()}.");
            }
            return res;
        }


        public override bool                                                    ApplyParameter(ApiMsg.CreatePlanReq create, ApiMsg.PlanTemplateParameter parameter) => false;
        public override bool                                                    CheckDefinition(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan)
        {
            // A null anywhere in the chain makes the comparison false, so only a list with at
            // least one entry counts as a definition.
            var res = update?.laptop?.users?.users?.Count > 0;
            // Reads plan.summary.plan directly, so plan must carry a summary that has a plan.
            Logger.Write(Services.Severity.DEBUG, $"[{plan.summary.plan.planId}]:[{_entity_}]: plan update request {(res ? "contains" : "does not contain")} list of user to be associated with the plan.");
            return  res;
        }

        public override Entity.Operation VerifyDefinition(ApiMsg.UpdatePlanReq update, Entity.OperationFlag options, ApiMsg.PlanInfo plan, ApiMsg.PlanInfo basePlan)
        {
            // Always asks for creation, whatever the update, flags or base plan contain.
            var res = Entity.Operation.Create;
            return res;
        }
        //
        //
        // get details from plan
        //
        public override ProcessingInfoBase GetDetails(ApiMsg.PlanInfo plan, int userId, int localeId) 
            => plan.laptop?.users;
        //
        // does plan have details for the entity
        //
        public override bool HasDetails(ApiMsg.PlanInfo plan) 
            => true;

        public override ProcessingInfoBase GetDefintion(ApiMsg.PlanInfo plan, bool doNotReturnNull = true)
        {
            // A missing laptop section or users block yields an empty PlanUsers unless the caller
            // allows null.
            var plandef = plan.laptop == null ? null : plan.laptop.users;
            return plandef == null && doNotReturnNull ? new ApiMsg.PlanUsers() : plandef;
        }

        /// <summary>
        /// Returns true only when a non-empty list was resolved. An absent or empty list returns
        /// false without adding an error.
        /// </summary>
        private bool CreateOrUpdate(string operation, ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan, Entity.OperationFlag options, List<ApiMsg.PlanComponentError> errors, int userId, int localeId)
        {
            var res = false;
            if (update != null)
            {
                if (update.laptop != null)
                {
                    if (update.laptop.users != null)
                    {
                        if (update.laptop.users.users != null && update.laptop.users.users.Count > 0)
                        {
                            // Locks on the list instance so concurrent calls holding the same list
                            // do not resolve it at the same time. The lock stays on this original
                            // list even after the list is replaced below.
                            lock (update.laptop.users.users)
                            {
                                Logger.Write(Services.Severity.INFORMATIONAL, $"[{plan.summary.plan.planId}]:[{_entity_}]: resolve and invite plan users. Total [{update.laptop.users.users.Count}] entities to be processed.");

                                // Sends a RESET request carrying the same list object, whatever
                                // operation type the update asked for.
                                var users   = new ApiMsg.UpdatePlanUsers() { userOperationType = AppMsg.ListOperationType.RESET, users = update.laptop.users.users };
                                var progres = ProcessMessage(users, typeof(ApiMsg.UpdatePlanUsers), typeof(ApiMsg.GenericResp), doNotLogError: false, userId, localeId);

                                // A returned UpdatePlanUsers is the success shape; a GenericResp
                                // carries the error.
                                if (progres is ApiMsg.UpdatePlanUsers users_done)
                                {
                                    update.laptop.users.users = users_done.users;
                                    // An entry counts as resolved when its user, user group or
                                    // external group id is positive. For example, three entries
                                    // with userId 5, userGroupId 0 and groupId 9 count as 2 out of
                                    // 3.
                                    var users_done_ok = update.laptop.users.users.Sum(u => ((u.user?.userId ?? 0 )> 0 || (u.userGroup?.userGroupId ?? 0) > 0 || (u.externalUserGroup?.groupId ?? 0) > 0) ? 1 : 0);

                                    Logger.Write(Services.Severity.DEBUG, $"[{plan.summary.plan.planId}]:[{_entity_}]: users resolving and invitation succeeded for [{users_done_ok}] out of [{update.laptop.users.users.Count}] users and user groups.");
                                    res = true;
                                }
                                else if (progres is ApiMsg.GenericResp response)
                                {
                                    // After the list is cleared, later steps see no users for this
                                    // update.
                                    update.laptop.users.users = null;
                                    errors.Add(new ApiMsg.PlanComponentError().Set(ApiMsg.PlanEntities.Users, CvEntitiesMsg.EntityType.ENTITY_USER, response));
                                    Logger.Write(Services.Severity.ERROR, $"[{plan.summary.plan.planId}]:[{_entity_}]: user resolving and invitation failed. Error [{response.errorCode}:{response.errorMessage}].");
                                }
                                else
                                {
                                    // Any other response type also clears the list, but it records
                                    // no error and logs nothing.
                                    update.laptop.users.users = null;
                                }
                            }
                        }
                    }
                }
            }
            return res;
        }
        //
        // create plan attributes
        //
        public override bool Create(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan, Entity.OperationFlag options, List<ApiMsg.PlanComponentError> errors, int userId, int localeId)
        {
            // Creation resolves users exactly as Update does, through the same shared path.
            return CreateOrUpdate("create", update, plan, options, errors, userId, localeId);
        }
        //
        // update plan attributes
        //
        public override bool Update(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan, Entity.OperationFlag options, List<ApiMsg.PlanComponentError> errors, int userId, int localeId)
        {
            // Update shares the create path, so both leave the resolved or cleared list in the
            // update request.
            return CreateOrUpdate("update", update, plan, options, errors, userId, localeId);
        }
    }

}
