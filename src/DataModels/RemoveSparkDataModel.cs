/*
 * Names two user guids: a target user and the current user.
 */
namespace SparkApp.DataModels
{
    public class RemoveSparkDataModel
    {
        public string TargetUserGuid { get; set; }
        public string CurrentUserGuid { get; set; }
    }
}
