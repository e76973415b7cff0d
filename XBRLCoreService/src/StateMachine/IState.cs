namespace XBRLCoreService.StateMachine
{
    /// <summary>
    /// Define la primitiva de un estado dentro de la Máquina de Estado
    /// </summary>
    public interface IState
    {
        /// <summary>
        /// Avanza al próximo estado
        /// </summary>
        /// <param name="actionName">Nombre de la acción para registrar la transición</param>
        void Next(string actionName);
        /// <summary>
        /// Agrega información adicional al estado
        /// </summary>
        /// <param name="information">informacin adicional del estado</param>
        void AddInfo(string information);
        /// <summary>
        /// Imprime el estado
        /// </summary>
        /// <returns>Un string con el estado</returns>
        string Print();
    }
}
