/// <summary>
/// Steps of UploadDataGameFlow. NONE is the idle step.
/// </summary>
public enum UploadGameFlow
{
    NONE,
    START_UPLOAD,
    CHECKING_FILE_EXIST,
    UPLOAD
}
