namespace Veltafen.Client.HandTalk.Boards
{
    /// <summary>
    /// 바둑판의 예측 상태
    /// </summary>
    public enum PredictStatus
    {
        Stop,
        Pause,
        Predict,
    }
}
