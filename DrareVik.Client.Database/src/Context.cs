/*
 * Abstract Entity Framework Core context that the services depend on, so the container can supply
 * a concrete subclass such as ClientContext.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace DrareVik.Client.Database;

public abstract class Context : DbContext
{
    public Context() { }

    protected Context(DbContextOptions options) : base(options) { }
}
