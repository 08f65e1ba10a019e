using System;

namespace QuasaLia.WAModel.ViewModels
{
    /// <summary>
    /// A project with its owner's nick name and the total amount backed so far.
    /// </summary>
    public class ProjectViewModel
    {
        public int? ProjectId { get; set; }
        public string ProjectName { get; set; }
        public int? ProjectUserId { get; set; }
        public string ProjectNickName { get; set; }
        public DateTime DueDate { get; set; }
        public decimal ProjectGoal { get; set; }
        public decimal TotalBackAmount { get; set; }
        /// <summary>
        /// Login name of the administrator who edits the project.
        /// </summary>
        public string Editor { get; set; }
    }
}
