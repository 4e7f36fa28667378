using SelneTro.Common.Base;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace SelneTro.Bridge
{
    /// <summary>
    /// Routes a request by its path ("Project.X", "Preview.Y", "ModulesStatus.Z") to the handler that the
    /// owning side registered at start. A path with no handler answers an empty response.
    /// </summary>
    public sealed class Entry : SingletonBase<Entry>
    {
        private readonly ConcurrentDictionary<string, Func<RequestEntity, ResponseEntity>> m_handlers =
            new ConcurrentDictionary<string, Func<RequestEntity, ResponseEntity>>();

        private Entry()
        {
        }

        public void Register(string path, Func<RequestEntity, ResponseEntity> handler)
        {
            m_handlers[path] = handler;
        }

        public ResponseEntity CallApi(RequestEntity request)
        {
            Func<RequestEntity, ResponseEntity> handler;
            if (request == null || !m_handlers.TryGetValue(request.Path ?? string.Empty, out handler))
                return new ResponseEntity();
            return handler(request) ?? new ResponseEntity();
        }

        public Task<ResponseEntity> CallApiAsync(RequestEntity request)
        {
            return Task.Run(() => CallApi(request));
        }
    }
}
