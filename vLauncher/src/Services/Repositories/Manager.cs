using vLauncher.Models.Database;
using vLauncher.Services.Repositories.Interfaces;

namespace vLauncher.Services.Repositories;

/// <summary>
/// Shared base of the managers: one entity set of the scope's ApplicationDbContext.
/// </summary>
internal abstract class Manager<T> : IManager<T> where T : class
{
    protected readonly ApplicationDbContext Context;

    protected Manager(ApplicationDbContext context)
    {
        Context = context;
    }

    public IQueryable<T> Entities => Context.Set<T>();

    public async Task<T?> FindByIdAsync(string id) => await Context.Set<T>().FindAsync(id);

    public async Task CreateAsync(T entity) => await Context.Set<T>().AddAsync(entity);

    public void Update(T entity) => Context.Set<T>().Update(entity);
}
