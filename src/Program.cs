using MELVERIO.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;


var builder = WebApplication.CreateBuilder(args);
// The context is scoped, so each request gets its own context; the connection string is read
// from the "SERVER" entry.
builder.Services.AddDbContext<MELVERIOContext>(options => options.UseMySQL(builder.Configuration.GetConnectionString("SERVER")));


builder.Services.AddControllers();

builder.Services.AddEndpointsApiExplorer();
builder.Services.AddSwaggerGen();

var app = builder.Build();

// Swagger and its UI are mapped without an environment check, so they are served in every
// environment.
app.UseSwagger();
app.UseSwaggerUI();

app.UseHttpsRedirection();

app.UseAuthorization();

app.MapControllers();

app.Run();
