internal static class CommonAssemblyInfo
{
    public const string PublicKey = "0024000004800000940000000" + "6020000002400005253413100" + "0400000100010081d5b7c137a76d169" +
                                    "6069d324f262159ec727b92f8cefbced" + "367011eb480c8606818074639f01b6a" + "8fe51f56af1e7b6891ace457a0445691" +
                                    "564395b08b8f94d602c8a336e107fc042" + "991516904cce36d9b2f0eada43268df" + "d2f7d119e44a4f534d4c951787fc0f098" +
                                    "a38263afa093bf264ba9de895e2472fa1" + "34f6d53dbb21cf";

    public const string DynamicAssemblyFullName = "DynamicProxyGenAssembly2,PublicKey="
                                                  + "0024000004800000940000000" + "6020000002400005253413100" + "04000001000100c547cac37abd99c8d"
                                                  + "b225ef2f6c8a3602f3b3606cc9891605d" + "02baa56104f4cfc0734aa39b93bf785" + "2f7d9266654753cc297e7d2edfe0bac1"
                                                  + "cdcf9f717241550e0a7b191195b7667bb" + "4f64bcb8e2121380fd1d9d46ad2d92d" + "2d15605093924cceaf74c4861eff62ab"
                                                  + "f69b9291ed0a340e113be11e6a7d3113e" + "92484cf7045cc7";
}
