using System;

namespace tubetilla
{
    /// <summary>
    /// Signatures for passing a task, an error message or a whole-number progress percentage to a
    /// handler.
    /// </summary>
    internal delegate void ShowVideoTaskHandler(VideoTask videoTask);
    internal delegate void ShowErrorMessageHandler(String errorMessage);
    internal delegate void ProgressHandler(VideoTask videoTask, int percentage);
    internal delegate void ConvertProgressChangedDelegate(int percentage);
    internal delegate void ConfirmUpdateDelegate();
}
