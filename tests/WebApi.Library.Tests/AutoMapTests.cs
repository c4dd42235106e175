/*
 * Checks that a profile derived from AutoMapProfile and registered through SetupAutoMapper maps
 * UPPER_UNDERSCORE source names onto PascalCase ones, through the single, async and list mapping
 * helpers.
 */
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using net.xBei.Helper;
using net.xBei.Models;
using net.xBei.Models.Mapping;
using net.xBei.WebApi;

namespace WebApi.Library.Tests;

public class AutoMapTests
{
    public class Row
    {
        public int USER_ID { get; set; }
        public string USER_NAME { get; set; }
    }

    public class User
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string Note { get; set; }
    }

    public class MapProfile : AutoMapProfile
    {
        public MapProfile()
        {
            // The conventions split USER_ID into User and Id and rejoin them as UserId, so no
            // member has to be mapped by hand.
            SourceMemberNamingConvention = new UpperUnderscoreNamingConvention();
            DestinationMemberNamingConvention = PascalCaseNamingConvention.Instance;
            // Note has no source member and stays null unless set afterwards.
            CreateMap<Row, User>();
        }
    }

    [Fact]
    public async Task ProfileMapsUpperUnderscoreOntoPascalCase()
    {
        var mapper = new ServiceCollection().SetupAutoMapper<MapProfile>().BuildServiceProvider().GetRequiredService<IMapper>();
        var row = new Row { USER_ID = 7, USER_NAME = "小明" };

        // The callback runs on the mapped User, which is how Note becomes after.
        var user = row.AutoMapping<User>(mapper, u => u.Note = "after");
        Assert.Equal((7, "小明", "after"), (user.UserId, user.UserName, user.Note));
        Assert.Equal(7, (await Task.FromResult(row).AutoMappingAsync<Row, User>(mapper)).UserId);
        // The second row leaves USER_ID at 0; only names are compared, in source order.
        Assert.Equal(["小明", "小红"], (await Task.FromResult(new[] { row, new Row { USER_NAME = "小红" } }).AutoMappingListAsync<Row, User>(mapper)).Select(u => u.UserName));
    }
}
