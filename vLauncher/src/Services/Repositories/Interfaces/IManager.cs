/*
 * Generic repository over one entity type: query, find by id, add, update.
 */
namespace vLauncher.Services.Repositories.Interfaces;

public interface IManager<T> where T : class
{
    IQueryable<T> Entities { get; }

    Task<T?> FindByIdAsync(string id);

    Task CreateAsync(T entity);

    void Update(T entity);
}
