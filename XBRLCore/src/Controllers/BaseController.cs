using Microsoft.AspNetCore.Mvc;
using XBRLCoreService.StateMachine;
using XBRLCoreService.Utilities;

namespace XBRLCore.Controllers
{
    /// <summary>
    /// Базовый контроллер
    /// </summary>
    public abstract class BaseController<T> : ControllerBase
    {
        /// <summary>
        /// Логгер событий
        /// </summary>
        protected ILogger<T> Logger { get; private set; }

        /// <summary>
        /// Базовый контроллер
        /// </summary>
        /// <param name="logger">Логгер событий</param>
        /// <exception cref="ArgumentNullException">Ошибка аргумента, если на входе нулл</exception>
        public BaseController(ILogger<T> logger)
        {
            Logger = logger ?? throw new ArgumentNullException(nameof(logger), "Аргумент не может быть null.");
        }

        /// <summary>
        /// Обертка для метода api (Асинхронная версия)
        /// </summary>
        /// <typeparam name="V">Тип возвращаемого объекта</typeparam>
        /// <param name="restName">REST-метод для записи информации в лог</param>
        /// <param name="controllerName">Контроллер для записи информации в лог</param>
        /// <param name="controllerAction">Выполняемый метод</param>
        /// <returns>Объект</returns>
        protected async Task<IActionResult> AspectFuncRequestAsync<V>(string restName, string controllerName, Func<IState, Task<V>> controllerAction)
        {
            var state = new State(restName);
            // This is stored before the inner call so that AspectFuncRequestWithoutHttpCodeAsync
            // finds this same state under the "IState" key.
            HttpContext.Items["IState"] = state;

            V rez = await AspectFuncRequestWithoutHttpCodeAsync(restName, controllerName, controllerAction);

            return Ok(rez);
        }

        /// <summary>
        /// Обертка для метода api (Асинхронная версия)
        /// </summary>
        /// <typeparam name="V">Тип возвращаемого объекта</typeparam>
        /// <param name="restName">REST-метод для записи информации в лог</param>
        /// <param name="controllerName">Контроллер для записи информации в лог</param>
        /// <param name="controllerAction">Выполняемый метод</param>
        /// <returns>Объект</returns>
        protected async Task<V> AspectFuncRequestWithoutHttpCodeAsync<V>(string restName, string controllerName, Func<IState, Task<V>> controllerAction)
        {
            var trakerId = Guid.NewGuid();
            // The State placed in HttpContext.Items by AspectFuncRequestAsync is reused here. When
            // that item is absent or is not a State, a new State named after restName is made, so
            // this method also works when called directly.
            var performanceTraker = PerformanceTracker.Take(trakerId, HttpContext.Items["IState"] as State ?? new State(restName));
            // Logging and the HttpContext items come before StartTimer, so their cost is not
            // timed.
            LogRequest($"restName={restName}", controllerName, restName, performanceTraker.Id);
            performanceTraker.StartTimer();

            // Exceptions from the action propagate unchanged, and nothing is wrapped or logged
            // here on failure.
            V rez = await controllerAction(performanceTraker.State);

            return rez;
        }

        /// <summary>
        /// Обертка для метода api (Асинхронная версия)
        /// </summary>
        /// <param name="controllerAction">Выполняемый метод</param>
        /// <param name="controllerName">Контроллер для записи информации в лог</param>
        /// <returns>Ничего или OK в случае успеха, или статусный код ошибки</returns>
        protected async Task<IActionResult> AspectActionRequestAsync(Func<Task> controllerAction, string controllerName)
        {
            var trakerId = Guid.NewGuid();
            var performanceTraker = PerformanceTracker.Take(trakerId, null);
            // nameof gives the parameter name, so ActionName is always recorded as
            // "controllerAction" here.
            LogRequest("AspectActionRequest", controllerName, nameof(controllerAction), performanceTraker.Id);
            performanceTraker.StartTimer();

            await controllerAction();

            return Ok();
        }

        /// <summary>
        /// Обертка для метода api возвращающего содержимое файла
        /// </summary>
        /// <typeparam name="S">Тип Stream</typeparam>
        /// <param name="controllerAction">Выполняемый метод (Асинхронный)</param>
        /// <param name="fileName">Имя файла</param>
        /// <param name="controllerName">Контроллер для записи информации в лог</param>
        /// <returns>Содержимое файла</returns>
        protected async Task<IActionResult> AspectFileRequestAsync<S>(Func<Task<S>> controllerAction, string fileName, string controllerName) where S : Stream
        {
            var trakerId = Guid.NewGuid();
            var performanceTraker = PerformanceTracker.Take(trakerId, null);
            LogRequest("AspectFileRequest", controllerName, nameof(controllerAction), performanceTraker.Id);
            performanceTraker.StartTimer();

            S stream = await controllerAction();
            // FileStreamResult disposes the stream after writing the response, so the action must
            // hand over a stream it no longer needs.
            return File(stream, "application/octet-stream", fileName);
        }

        private void LogRequest(string logInformation, string controllerName, string actionName, Guid trakerId)
        {
            Logger.LogInformation(logInformation);
            SetHttpContextItems(controllerName, actionName, trakerId);
        }

        /// <summary>
        /// Each wrapper call overwrites these keys, so a second call within one request replaces
        /// the first call's values.
        /// </summary>
        private void SetHttpContextItems(string controllerName, string actionName, Guid trakerId)
        {
            HttpContext.Items["ControllerName"] = controllerName;
            HttpContext.Items["ActionName"] = actionName;
            HttpContext.Items["PerformanceTrackerId"] = trakerId;
        }
    }
}
