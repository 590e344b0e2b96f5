/*
 * Models a multi-step approval. An AuditFlow follows one AuditTemplateEnum template, points at its
 * current AuditStep and collects AuditLog entries, while the steps of a template are ordered by
 * No.
 */
using System;
using System.Collections.Generic;
using DomainModel.Enum;

namespace DomainModel.Aggregate.AuditAggregate
{
    /// <summary>
    /// 审核流程
    /// </summary>
    public class AuditFlow
    {
        public int Id { get; set; }

        public AuditTemplateEnum AuditTemplate { get; set; }

        /// <summary>
        /// Nullable, so a flow can have no current step.
        /// </summary>
        public int? AuditStepNowId { get; set; }

        /// <summary>当前审核步骤</summary>
        public AuditStep AuditStepNow { get; set; }

        public List<AuditLog> AuditLogs { get; set; } = new List<AuditLog>();
    }

    /// <summary>
    /// 审核步骤
    /// </summary>
    public class AuditStep
    {
        public int Id { get; set; }

        public AuditTemplateEnum AuditTemplateId { get; set; }

        /// <summary>步骤序号，从 1 开始</summary>
        public int No { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// 审核记录
    /// </summary>
    public class AuditLog
    {
        public int Id { get; set; }

        public int AuditFlowId { get; set; }

        /// <summary>
        /// Nullable bool, so a log row may record neither a pass nor a fail.
        /// </summary>
        public bool? IsPass { get; set; }

        public string AuditAdvice { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
