/*
 * Builds the update-plan request used by plan handlers, either from a create request or from
 * another update request, and also copies single entity definitions, reads entity override
 * properties and fills plan component errors. Both ConvertFrom overloads follow one path: copy the
 * summary and inheritance, look up the subtype's plan definition through Factory, fill the
 * required, forbidden and possible lists, then let each possible entity except the storage policy
 * copy its own part through Factory.Entity. The sealed bit is folded into the summary restrictions
 * last. Every error Set overload passes its error to the one that takes an int code and a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers.Plan
{
    public static class MessageExtension
    {
        /// <summary>
        /// Fills the given update object in place and returns it; a null update is returned as is
        /// without reading create. The summary is assigned from create.plan.summary, while the
        /// inheritance lists are built as new lists.
        /// </summary>
        public static ApiMsg.UpdatePlanReq ConvertFrom(this ApiMsg.UpdatePlanReq update, ApiMsg.CreatePlanReq create)
        {
            if (update != null)
            {
                update.summary = (create != null && create.plan != null) ? create.plan.summary : null;
                // Both entity lists are marked Replace, so the update carries whole lists rather
                // than changes, and a missing list in create becomes an empty list, not null.
                update.inheritance = (create != null && create.plan != null && create.plan.inheritance != null) ? new ApiMsg.UpdatePlanInheritanceRules()
                {
                    isSealed = create.plan.inheritance.isSealed,
                    enforcedEntitiesOperationType = AppMsg.ListOperationType.Replace,
                    enforcedEntities = (create.plan.inheritance.enforcedEntities != null) ? new List<ApiMsg.PlanEntities>(create.plan.inheritance.enforcedEntities) : new List<ApiMsg.PlanEntities>(),
                    privateEntitiesOperationType = AppMsg.ListOperationType.Replace,
                    privateEntities = (create.plan.inheritance.privateEntities != null) ? new List<ApiMsg.PlanEntities>(create.plan.inheritance.privateEntities) : new List<ApiMsg.PlanEntities>()
                } : null;

                // The definition is looked up by the subtype in the create request's summary. Any
                // of its three entity arrays that is null becomes an empty list, so the definition
                // lists are never null.
                IPlanDefinition planDefinition = Factory.PlanDefinition(create.plan.summary.subtype);
                update.definition = new ApiMsg.PlanDefinition()
                {
                    basePlanSubtype = planDefinition.BaseId,
                    required = new List<ApiMsg.PlanEntities>((planDefinition.RequiredEntities != null) ? planDefinition.RequiredEntities : new ApiMsg.PlanEntities[0]),
                    forbidden = new List<ApiMsg.PlanEntities>((planDefinition.ForbiddenEntities != null) ? planDefinition.ForbiddenEntities : new ApiMsg.PlanEntities[0]),
                    possible = new List<ApiMsg.PlanEntities>((planDefinition.PossibleEntities != null) ? planDefinition.PossibleEntities : new ApiMsg.PlanEntities[0])
                };

                // Skip PLAN_STORAGE_POLICY as it is a computed entity. A subtype without a
                // definition has no entities to copy.
                foreach (var planEntity in (Factory.PlanDefinition(update.summary.subtype).PossibleEntities ?? new ApiMsg.PlanEntities[0]).Where(e => (e != ApiMsg.PlanEntities.PLAN_STORAGE_POLICY)))
                {
                    // The loop walks the possible entities of the subtype now in update.summary,
                    // and Factory.Entity gives each one its handler; an entity with no handler is
                    // skipped.
                    IPlanEntity entity = Factory.Entity(planEntity);
                    if (entity != null)
                    {
                        // The returned bool gates the component pass: only when it is true does
                        // each component from Factory.EntityComponents get the same update and
                        // create pair, with null components skipped.
                        bool isComponentSupported = entity.CopyDefinition(update, create);

                        if (isComponentSupported)
                        {
                            foreach (IPlanEntityComponent componentEntity in Factory.EntityComponents(planEntity))
                            {
                                if (componentEntity != null)
                                    componentEntity.CopyDefinition(update, create);
                            }
                        }
                    }
                }

                // The bit is only ever OR'ed in: a sealed inheritance adds
                // ISSEALED_PROTECTBACKUPPLAN, an unsealed one ORs 0 and leaves any bits already
                // set.
                if (update.inheritance != null && update.summary != null)
                    update.summary.restrictions |= (uint)(update.inheritance.isSealed ? AppMsg.PlanRestrictions.ISSEALED_PROTECTBACKUPPLAN : 0);
            }

            return update;
        }

        /// <summary>
        /// Same flow as the create overload, but summary and inheritance are taken from the source
        /// update as they stand, and entities copy without a component pass, their CopyDefinition
        /// result unused.
        /// </summary>
        public static ApiMsg.UpdatePlanReq ConvertFrom(this ApiMsg.UpdatePlanReq dest, ApiMsg.UpdatePlanReq source)
        {
            if (dest != null)
            {
                dest.summary = (source != null) ? source.summary : null;
                dest.inheritance = (source != null) ? source.inheritance : null;
                
                IPlanDefinition planDefinition = Factory.PlanDefinition(source.summary.subtype);
                dest.definition = new ApiMsg.PlanDefinition()
                {
                    basePlanSubtype = planDefinition.BaseId,
                    required = new List<ApiMsg.PlanEntities>((planDefinition.RequiredEntities != null) ? planDefinition.RequiredEntities : new ApiMsg.PlanEntities[0]),
                    forbidden = new List<ApiMsg.PlanEntities>((planDefinition.ForbiddenEntities != null) ? planDefinition.ForbiddenEntities : new ApiMsg.PlanEntities[0]),
                    possible = new List<ApiMsg.PlanEntities>((planDefinition.PossibleEntities != null) ? planDefinition.PossibleEntities : new ApiMsg.PlanEntities[0])
                };

                // Skip PLAN_STORAGE_POLICY as it is a computed entity
                foreach (var planEntity in (Factory.PlanDefinition(dest.summary.subtype).PossibleEntities ?? new ApiMsg.PlanEntities[0]).Where(e => (e != ApiMsg.PlanEntities.PLAN_STORAGE_POLICY)))
                {
                    // Handlers are looked up by the subtype in dest.summary, which at this point
                    // is the source summary.
                    IPlanEntity entity = Factory.Entity(planEntity);

                    if (entity != null)
                        entity.CopyDefinition(dest, source);
                }

                if (dest.inheritance != null && dest.summary != null)
                    dest.summary.restrictions |= (uint)(dest.inheritance.isSealed ? AppMsg.PlanRestrictions.ISSEALED_PROTECTBACKUPPLAN : 0);
            }

            return dest;
        }        

        /// <summary>
        /// Copies one entity's definition from a processing message into dest through that entity's
        /// handler; an entity with no handler leaves dest unchanged. Returns dest for chaining.
        /// </summary>
        public static ApiMsg.UpdatePlanReq SetEntity(this ApiMsg.UpdatePlanReq dest, ApiMsg.PlanEntities planEntity, ProcessingInfoBase source)
        {
            IPlanEntity entity = Factory.Entity(planEntity);

            if (entity != null)
                entity.CopyDefinition(dest, source);

            return dest;
        }

        /// <summary>
        /// Defaults come from the plan: definesEntity is true only when the plan has no parent or a
        /// parent id of 0, and the override is NONE. If the message has a field named by
        /// variableName, its own definesEntity and overrideEntity fields replace those defaults.
        /// </summary>
        public static ApiMsg.EntityProperties GetEntityProperty(this ProcessingInfoBase message, ApiMsg.PlanSummary plan, string variableName)
        {
            ApiMsg.EntityProperties properties = new ApiMsg.EntityProperties()
            {
                definesEntity = (plan.parent != null && plan.parent.planId != 0) ? false : true,
                overrideEntity = ApiMsg.PlanEntityOverride.PLAN_ENTITITY_OVERRIDE_NONE
            };

            object value = null;

            // A null message or a name with no field value keeps both defaults.
            if (message != null && message.getFieldValue(message.getNameToFieldId(variableName), out value))
            {
                ApiMsg.EntityProperties entityProperties = (value as ApiMsg.EntityProperties);

                // Each property is taken on its own, so a message that sets only overrideEntity
                // keeps the parent-derived definesEntity.
                if (entityProperties.getFieldValue(entityProperties.getNameToFieldId("definesEntity"), out value))
                {
                    properties.definesEntity = (bool)value;
                }

                if (entityProperties.getFieldValue(entityProperties.getNameToFieldId("overrideEntity"), out value))
                {
                    properties.overrideEntity = (ApiMsg.PlanEntityOverride)value;
                }
            }

            return properties;
        }

        /// <summary>
        /// Returns a new object with the same two fields; null stays null.
        /// </summary>
        public static ApiMsg.EntityProperties Clone(this ApiMsg.EntityProperties @this)
        {
            return (@this != null) ? new ApiMsg.EntityProperties()
            {
                definesEntity = @this.definesEntity,
                overrideEntity = @this.overrideEntity
            } : null;
        }

        /// <summary>
        /// These overloads adapt each response type to its code and message, then share the
        /// int-code overload.
        /// </summary>
        public static ApiMsg.PlanComponentError Set(this ApiMsg.PlanComponentError message, ApiMsg.PlanEntities planEntity, CvEntitiesMsg.EntityType entityType, AppMsg.GenericResp error)
        {
            return Set(message, planEntity, entityType, error.errorCode, error.errorMessage);
        }

        public static ApiMsg.PlanComponentError Set(this ApiMsg.PlanComponentError message, ApiMsg.PlanEntities planEntity, CvEntitiesMsg.EntityType entityType, ApiMsg.GenericResp error)
        {
            return Set(message, planEntity, entityType, error.errorCode, error.errorMessage);
        }

        public static ApiMsg.PlanComponentError Set(this ApiMsg.PlanComponentError message, ApiMsg.PlanEntities planEntity, CvEntitiesMsg.EntityType entityType, TMMsgMsg.GenericResp error)
        {
            return Set(message, planEntity, entityType, error.errorCode, error.errorMessage);
        }

        /// <summary>
        /// This error type carries its text in errorString and its code is cast to int.
        /// </summary>
        public static ApiMsg.PlanComponentError Set(this ApiMsg.PlanComponentError message, ApiMsg.PlanEntities planEntity, CvEntitiesMsg.EntityType entityType, EVGuiMsg.ErrorInfo error)
        {
            return Set(message, planEntity, entityType, (int)error.errorCode, error.errorString);
        }

        public static ApiMsg.PlanComponentError Set(this ApiMsg.PlanComponentError message, ApiMsg.PlanEntities planEntity, CvEntitiesMsg.EntityType entityType, IdaMsg.GenericResp error)
        {
            return Set(message, planEntity, entityType, error.errorCode, error.errorMessage);
        }

        public static ApiMsg.PlanComponentError Set(this ApiMsg.PlanComponentError message, ApiMsg.PlanEntities planEntity, CvEntitiesMsg.EntityType entityType, HandlerError errorCode, string errorMessage)
        {
            return Set(message, planEntity, entityType, (int)errorCode, errorMessage);
        }

        /// <summary>
        /// Sets planEntity, replaces entity with a fresh EntityLevel holding only the type, and
        /// returns the same message.
        /// </summary>
        public static ApiMsg.PlanComponentError Set(this ApiMsg.PlanComponentError message, ApiMsg.PlanEntities planEntity, CvEntitiesMsg.EntityType entityType, int errorCode, string errorMessage)
        { 
            message.planEntity = planEntity;
            message.entity = new CvEntitiesMsg.EntityLevel()
            {
                _type_ = entityType
            };

            // An existing status object is reused, so any other fields on it stay; only its code
            // and message are overwritten.
            message.status = (message.status != null) ? message.status : new ApiMsg.GenericResp();
            message.status.errorCode = errorCode;
            message.status.errorMessage = errorMessage;

            return message;
        }
    }
} 
